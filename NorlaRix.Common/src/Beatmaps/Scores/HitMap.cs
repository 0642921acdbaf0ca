namespace NorlaRix.Common.Beatmaps.Scores;

/// <summary>
/// Every hit of a play in order: ms is the audio time of the hit, hit the offset between note and
/// hit as a fraction of the total hit window, -1 to 1.
/// </summary>
public class HitMap : List<(double ms, double hit)>
{
}
