/// <summary>
/// The music sets of MusicBase: the level map and the match-3 play.
/// </summary>
public enum MusicType
{
    Map,
    Match3
}
