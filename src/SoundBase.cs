using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound effects played as one-shots on an AudioSource, with a volume saved in PlayerPrefs. Later
/// duplicates destroy themselves in Awake.
/// </summary>
public class SoundBase : MonoBehaviour
{
    public static SoundBase Instance;

    public AudioClip click;
    public AudioClip getStarIngr;
    public AudioClip wrongMatch;
    public AudioClip appearPackage;
    public AudioClip appearStipedColorBomb;
    public AudioClip strippedExplosion;
    public AudioClip destroyPackage;
    public AudioClip block_destroy;

    public AudioClip[] SelectItem;
    public AudioClip[] itemDestroy;
    public AudioClip[] drop;
    public AudioClip[] gameOver;
    public AudioClip[] complete;
    public AudioClip[] star;

    private float _soundVolume;

    public float SoundVolume
    {
        get { return _soundVolume; }
        private set
        {
            // PlayerPrefs is written only when the value changes.
            if (_soundVolume != value)
            {
                _soundVolume = value;
                PlayerPrefs.SetFloat(_keySoundVolume, value);
                PlayerPrefs.Save();
            }
        }
    }

    private AudioSource _soundAudioSource;

    // The frame in which each clip last played, for PlayOneShot(clip, true).
    private readonly Dictionary<AudioClip, int> _lastPlayedFrame = new Dictionary<AudioClip, int>();

    private readonly string _keySoundVolume = "SoundVolume";

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _soundAudioSource = GetComponent<AudioSource>();
        if (_soundAudioSource == null)
        {
            _soundAudioSource = gameObject.AddComponent<AudioSource>();
        }

        _soundAudioSource.playOnAwake = false;

        // Loaded in Awake, not Start as MusicBase does, so the sound toggle and the first sounds
        // see the saved volume. The field is set directly: loading is not a change to save.
        _soundVolume = PlayerPrefs.GetFloat(_keySoundVolume, 1);
        SetVolume(SoundVolume);
    }

    public void SetVolume(float newVolume)
    {
        if (_soundAudioSource != null)
        {
            _soundAudioSource.volume = newVolume;
        }

        SoundVolume = newVolume;
    }

    public void PlayOneShot(AudioClip clip)
    {
        PlayOneShot(clip, false);
    }

    /// <summary>
    /// onePerFrame true plays the clip at most once per frame: a burst of the same sound in one
    /// frame (a chain of destroyed fruits, every falling fruit landing) plays it once instead of
    /// stacking. false always plays, as the one-argument form does.
    /// </summary>
    public void PlayOneShot(AudioClip clip, bool onePerFrame)
    {
        if (clip == null || _soundAudioSource == null)
        {
            return;
        }

        if (onePerFrame)
        {
            int lastFrame;
            if (_lastPlayedFrame.TryGetValue(clip, out lastFrame) && lastFrame == Time.frameCount)
            {
                return;
            }

            _lastPlayedFrame[clip] = Time.frameCount;
        }

        _soundAudioSource.PlayOneShot(clip);
    }
}
