/*
 * Links a UI toggle to sound volume, treating exactly 1 as on and setting 1 or 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSound : MonoBehaviour
{
    public Toggle MyToggle;

    private void OnEnable()
    {
        // Any volume other than exactly 1 shows the toggle as off.
        MyToggle.isOn = SoundBase.Instance.SoundVolume == 1f;
    }

    public void SwitchSound(bool newValue)
    {
        SoundBase.Instance.SetVolume(newValue ? 1f : 0);
    }
}
