// Stand-in for the 2DxFX shader effect components: plain components with the fields the game
// sets; nothing is drawn.

public class _2dxFX_Frozen : UnityEngine.MonoBehaviour
{
}

public class _2dxFX_BurningFX : UnityEngine.MonoBehaviour
{
}

public class _2dxFX_DesintegrationFX : UnityEngine.MonoBehaviour
{
    public float Seed;
    public float Desintegration;
}
