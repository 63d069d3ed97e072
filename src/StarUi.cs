using UnityEngine;

public class StarUi : MonoBehaviour
{
    /// <summary>
    /// Each enable gets a fresh random seed, and Desintegration is reset to 1 on both enable and
    /// disable.
    /// </summary>
    private void OnEnable()
    {
        _2dxFX_DesintegrationFX foobar = GetComponent<_2dxFX_DesintegrationFX>();
        if (foobar != null)
        {
            foobar.Seed = Random.Range(0.01f, 1f);
            foobar.Desintegration = 1f;
        }
    }

    private void OnDisable()
    {
        _2dxFX_DesintegrationFX foobar = GetComponent<_2dxFX_DesintegrationFX>();
        if(foobar != null)
        {
            foobar.Desintegration = 1f;
        }
    }
}
