namespace Selmezo.App
{
    /// <summary>
    /// An ad-tracking answer. unknown comes first, so it is the default of a field that has no
    /// answer yet.
    /// </summary>
    public enum TrackingEnabledStatuses
    {
        unknown,
        enabled,
        disabled
    }
}
