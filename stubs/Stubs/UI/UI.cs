// Stand-in for the engine's UI and text components (UnityEngine.UI Image, Toggle, Button;
// TextMeshPro's TextMeshProUGUI): plain holders of what the start prints.
using UnityEngine;

namespace UnityEngine.UI
{
    public sealed class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public sealed class Toggle : Behaviour
    {
        public bool isOn;
    }

    public sealed class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace UnityEngine.Audio
{
    // The scripts name this namespace (MusicBase); nothing in it is called.
    public sealed class AudioMixer : Object
    {
    }
}

namespace TMPro
{
    public sealed class TextMeshProUGUI : Behaviour
    {
        public string text = "";
    }
}
