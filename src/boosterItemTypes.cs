/// <summary>
/// The special item a fruit carries; None for a plain fruit.
/// </summary>
public enum boosterItemTypes
{
    None,
    Freeze,
    Bomb,
    StripeHorizontal,
    StripeVertical,
    Cross
}
