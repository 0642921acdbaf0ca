/*
 * Splits a list into consecutive groups of chunkSize by index; for example, five items with size 2
 * give [0,1], [2,3], [4].
 */
namespace NorlaRix.Performance.Difficulty.Skills;

public static class ListExtensions
{
    public static List<List<T>> Chunk<T>(this List<T> list, int chunkSize)
    {
        return list.Select((x, i) => new { Index = i, Value = x })
            .GroupBy(x => x.Index / chunkSize)
            .Select(x => x.Select(y => y.Value).ToList())
            .ToList();
    }
}
