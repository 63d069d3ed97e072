/*
 * Single music player with two looping AudioSource channels and two playlists, one for the map
 * menus and one for match-3 play. Each PlayMusic call moves the chosen playlist's index forward,
 * wrapping to zero, and swaps the clip only when it differs. The volume is applied to both
 * channels and kept in PlayerPrefs. Start must run before PlayMusic, because Start creates the
 * sources.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class MusicBase : MonoBehaviour
{
    public static MusicBase Instance;

    public AudioClip[] MusicMap;
    public AudioClip[] MusicMatch3;

    private int _musicMapNumber;

    private int MusicMapNumber
    {
        get { return _musicMapNumber; }
        // Values at or past the playlist length wrap to 0. For example, with 3 clips, index 2
        // moved up to 3 becomes 0.
        set { _musicMapNumber = ((MusicMap.Length > value) ? value : 0); }
    }

    private int _musicMatch3Number;

    private int MusicMatch3Number
    {
        get { return _musicMatch3Number; }
        set { _musicMatch3Number = ((MusicMatch3.Length > value) ? value : 0); }
    }

    private float _musicVolume;

    public float MusicVolume
    {
        get { return _musicVolume; }
        private set
        {
            // Saves only on a real change, so repeated SetVolume calls with the same value do not
            // write PlayerPrefs.
            if (_musicVolume != value)
            {
                _musicVolume = value;
                PlayerPrefs.SetFloat(_keyMusicVolume, value);
                PlayerPrefs.Save();
            }
        }
    }

    private AudioSource _musicAudioSourceMain;
    private AudioSource _musicAudioSourceBackGround;

    private readonly string _keyMusicVolume = "MusicVolume";

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // A second MusicBase destroys its whole GameObject, and the first stays as Instance.
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // A random start index varies the first track. PlayMusic adds one before reading, so the
        // first track played is the one after this index. Each playlist needs at least one clip,
        // because these values are used directly as indexes.
        MusicMapNumber = UnityEngine.Random.Range(0, MusicMap.Length);
        MusicMatch3Number = UnityEngine.Random.Range(0, MusicMatch3.Length);

        _musicAudioSourceMain = GetComponent<AudioSource>();
        if (_musicAudioSourceMain == null)
        {
            _musicAudioSourceMain = gameObject.AddComponent<AudioSource>();
        }

        // The background channel is always added as a new AudioSource, while the main channel
        // reuses any source already on the object.
        if (_musicAudioSourceBackGround == null)
        {
            _musicAudioSourceBackGround = gameObject.AddComponent<AudioSource>();
        }

        _musicAudioSourceBackGround.playOnAwake = false;

        MusicVolume = PlayerPrefs.GetFloat(_keyMusicVolume, 1);
        SetVolume(MusicVolume);
    }

    #region Methods - Music - Setup

    public void PlayMusic(MusicType newType, int channel = 1)
    {
        AudioClip newClip;

        switch (newType)
        {
            case MusicType.Map:
                MusicMapNumber++;
                newClip = MusicMap[MusicMapNumber];
                break;
            case MusicType.Match3:
                MusicMatch3Number++;
                newClip = MusicMatch3[MusicMatch3Number];
                break;
            default:
                throw new ArgumentOutOfRangeException("newType", newType, null);
        }

        AudioSource selectedAudioSource;
        // Any channel other than 1 uses the background source.
        switch (channel)
        {
            case 1:
                selectedAudioSource = _musicAudioSourceMain;
                break;
            case 2:
                selectedAudioSource = _musicAudioSourceBackGround;
                break;
            default:
                selectedAudioSource = _musicAudioSourceBackGround;
                break;
        }

        // Only a different clip restarts playback. A source already playing the same clip keeps
        // playing, and a stopped source is started again below.
        if (selectedAudioSource.clip != newClip)
        {
            selectedAudioSource.Stop();
            selectedAudioSource.clip = newClip;
            selectedAudioSource.loop = true;
        }

        if (selectedAudioSource.isPlaying == false)
        {
            selectedAudioSource.Play();
        }
    }

    /// <summary>
    /// The default of -1, or any number other than 1 or 2, stops both channels.
    /// </summary>
    public void StopMusic(int channel = -1)
    {
        AudioSource audioSource;
        switch (channel)
        {
            case 1:
                audioSource = _musicAudioSourceMain;
                break;
            case 2:
                audioSource = _musicAudioSourceBackGround;
                break;
            default:
                audioSource = null;
                break;
        }

        if (audioSource != null)
        {
            audioSource.Stop();
        }
        else
        {
            if (_musicAudioSourceMain != null)
            {
                _musicAudioSourceMain.Stop();
            }

            if (_musicAudioSourceBackGround != null)
            {
                _musicAudioSourceBackGround.Stop();
            }
        }
    }

    #endregion

    public void SetVolume(float newVolume)
    {
        if (_musicAudioSourceMain != null)
        {
            _musicAudioSourceMain.volume = newVolume;
        }

        if (_musicAudioSourceBackGround != null)
        {
            _musicAudioSourceBackGround.volume = newVolume;
        }

        // The volume is set on the sources first, then stored through MusicVolume, which saves it.
        MusicVolume = newVolume;
    }
}
