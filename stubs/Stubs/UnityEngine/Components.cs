// Stand-in for the engine's components: Camera (orthographic), Animation, SpriteRenderer, Sprite,
// AudioSource and AudioClip, Light. Nothing is drawn or played: what a player would see or hear
// is reported through Host.Report.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>The enabled camera tagged MainCamera in the live scene.</summary>
        public static Camera main
        {
            get { return Host.SceneComponents<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }

        float HalfWidth => orthographicSize * Screen.width / Screen.height;

        /// <summary>Orthographic: z is the distance in front of the camera, along its own axes.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float right = (position.x / Screen.width * 2 - 1) * HalfWidth;
            float up = (position.y / Screen.height * 2 - 1) * orthographicSize;
            Quaternion r = transform.rotation;
            return transform.position + r * new Vector3(right, up, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / HalfWidth + 1) / 2 * Screen.width, (local.y / orthographicSize + 1) / 2 * Screen.height, local.z);
        }
    }

    public sealed class Animation : Behaviour
    {
        public string playing;

        /// <summary>
        /// Returns true for any name and plays nothing, whereas Unity's Animation.Play returns
        /// false when it has no clip of that name.
        /// </summary>
        public bool Play(string animation)
        {
            playing = animation;
            return true;
        }

        public bool Play()
        {
            playing = name;
            Host.Report("animation " + name);
            return true;
        }

        public void Stop()
        {
            playing = null;
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public bool playOnAwake = true;
        /// <summary>
        /// Stays true until Stop, even for a clip that does not loop, whereas Unity's isPlaying
        /// turns false once the clip ends.
        /// </summary>
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
            Host.Report((loop ? "music started: " : "sound: ") + clip?.name + " (volume " + volume + ")");
        }

        public void Stop()
        {
            if (isPlaying)
            {
                Host.Report("music stopped: " + clip?.name);
            }
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip shot)
        {
            if (volume > 0)
            {
                Host.Report("sound: " + shot.name);
            }
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1;
    }
}
