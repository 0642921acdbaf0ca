/*
 * Converts a beatmap from one format type to another through Up; both types must implement
 * ICommonBeatmap.
 */
namespace NorlaRix.Common.Beatmaps.Migrations;

internal interface IBeatmapMigration<TDown, TUp>
    where TDown : ICommonBeatmap
    where TUp : ICommonBeatmap
{
    public TUp Up(TDown beatmap);
}
