/*
 * Links a UI toggle to music volume, treating exactly 1 as on and setting 1 or 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleMusic : MonoBehaviour
{
    public Toggle MyToggle;

    private void OnEnable()
    {
        // Any volume other than exactly 1 shows the toggle as off.
        MyToggle.isOn = MusicBase.Instance.MusicVolume == 1f;
    }

    public void SwitchMusic(bool newValue)
    {
        MusicBase.Instance.SetVolume(newValue ? 1f : 0);
    }
}
