/*
 * Scales every object in Screens uniformly to fit the screen's aspect ratio against an internal
 * portrait resolution, once at start and every frame if RealTimeScale is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenResolution : MonoBehaviour
{
    public bool RealTimeScale;

    [Header("Narrowing")]
    public bool ScaleNarrowing;
    public float MinNarrowing;

    [Header("Widening")]
    public bool ScaleWidening;

    [Header("Internal resolution")]
    public int InternalXWidth = 1080;
    public int InternalYHeigth = 1920;
    public float MaxWidening = 100f;

    //Objects to be scaled
    public GameObject[] Screens;

    /// <summary>
    /// Once 
    /// </summary>
    void Start()
    {
        ScaleScreens();
    }

    /// <summary>
    /// Every frame
    /// </summary>
    void Update()
    {
        if (RealTimeScale)
        {
            ScaleScreens();
        }
    }

    /// <summary>
    /// Scaling Screens
    /// </summary>
    private void ScaleScreens()
    {
        // Ratios are height over width; the default 1080x1920 gives about 1.778.
        float ratio = (float)InternalYHeigth / InternalXWidth;

        float ratioScale = (float)Screen.height / Screen.width;

        float scale = 1;
        // A 1080x2340 screen has ratio 2.167, so with narrowing on the scale becomes 1.778 / 2.167
        // ≈ 0.82; a 1536x2048 screen (1.333) with widening on gets about 1.33.
        if ((ScaleNarrowing && ratio < ratioScale) || (ScaleWidening && ratio > ratioScale))
        {
            scale = ratio / ratioScale;
        }

        // Both limits apply even when neither option changed the scale; MinNarrowing defaults to
        // 0, so it raises nothing unless set.
        if (scale < MinNarrowing)
        {
            scale = MinNarrowing;
        }

        if (scale > MaxWidening)
        {
            scale = MaxWidening;
        }

        for (int i = 0; i < Screens.Length; i++)
        {
            Screens[i].transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
