/*
 * Whenever this object is shown or hidden, sets Desintegration to 1 on an attached
 * _2dxFX_DesintegrationFX, if there is one.
 */
using UnityEngine;

public class StarUi : MonoBehaviour
{
    private void OnEnable()
    {
        _2dxFX_DesintegrationFX effect = GetComponent<_2dxFX_DesintegrationFX>();
        if (effect != null)
        {
            // Only enabling draws a new random seed, so each showing differs.
            effect.Seed = Random.Range(0.01f, 1f);
            effect.Desintegration = 1f;
        }
    }

    private void OnDisable()
    {
        _2dxFX_DesintegrationFX effect = GetComponent<_2dxFX_DesintegrationFX>();
        if(effect != null)
        {
            effect.Desintegration = 1f;
        }
    }
}
