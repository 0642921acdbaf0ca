/*
 * Builds beatmap sets on disk for the game tests. Chart makes one chart in memory. CreateSet
 * writes charts as JSON next to a silent WAV under Maps/<folder>. CreateDdz builds such a set in a
 * temporary folder and zips it. With the defaults, a chart has 16 notes, the first at 1000 ms, 500
 * ms apart.
 */
using System.IO.Compression;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using Newtonsoft.Json;

namespace NorlaRix.Tests.Game;

/// <summary>Beatmap sets for the game tests: a silent WAV and V1 charts, as a folder or a .ddz.</summary>
public static class TestMaps
{
    /// <summary>
    /// Example: notes 2 gives notes at 1000 and 1500 ms, at positions 0 and 1.
    /// </summary>
    public static CommonBeatmap Chart(string difficulty = "Hard", int notes = 16, int spacing = 500, long setId = -1, long beatmapId = -1)
    {
        var chart = new CommonBeatmap
        {
            Title = "Song", Artist = "Band", Creator = "mapper", DifficultyName = difficulty,
            AudioFile = "audio.wav", Health = 5, Sensitivity = 5, BeatmapSetId = setId, BeatmapId = beatmapId
        };
        // One tempo event at 0 ms, 120 BPM, for the whole chart.
        chart.Events.Add(new BPMChange { StartTime = 0, BPM = 120, BeatDivisor = 4 });
        for (int i = 0; i < notes; i++)
            chart.HitObjects.Add(new HitObject { StartTime = 1000 + i * spacing, Position = (NotePosition)(i % 2), Speed = 1 });
        return chart;
    }

    /// <summary>Writes a set folder under Maps/ with the audio and the charts; returns its path.</summary>
    public static string CreateSet(string gamePath, string folder = "1 Band - Song", double seconds = 12, params CommonBeatmap[] charts)
    {
        string setPath = Path.Combine(gamePath, "Maps", folder);
        Directory.CreateDirectory(setPath);
        File.WriteAllBytes(Path.Combine(setPath, "audio.wav"), SilentWav(seconds));
        // With no charts given, the default Chart() is written. Files are named by DifficultyName,
        // so two charts with the same name write one file, and the later one wins.
        foreach (var chart in charts.Length == 0 ? [Chart()] : charts)
            File.WriteAllText(Path.Combine(setPath, chart.DifficultyName + ".map.json"), JsonConvert.SerializeObject(chart));
        return setPath;
    }

    /// <summary>The same set as a .ddz archive (a zip of the set's files) at the given path.</summary>
    public static string CreateDdz(string path, params CommonBeatmap[] charts)
    {
        string folder = Directory.CreateTempSubdirectory("norlarix-ddz-").FullName;
        string setPath = CreateSet(folder, "set", 12, charts);
        // ZipFile.CreateFromDirectory throws if a file already exists at path.
        ZipFile.CreateFromDirectory(setPath, path);
        return path;
    }

    /// <summary>
    /// A mono 8-bit PCM WAV: 44 header bytes, then one byte per sample. Example: 12 s at 8000 Hz
    /// gives 96000 samples, a RIFF size of 96036 and a data size of 96000.
    /// </summary>
    public static byte[] SilentWav(double seconds, int rate = 8000)
    {
        int samples = (int)(seconds * rate);
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8.ToArray());
        writer.Write(36 + samples);
        writer.Write("WAVEfmt "u8.ToArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        // The byte rate equals the sample rate, because each sample is one byte on one channel.
        writer.Write(rate);
        writer.Write((short)1);
        writer.Write((short)8);
        writer.Write("data"u8.ToArray());
        writer.Write(samples);
        // In unsigned 8-bit PCM, 128 is the midpoint, so every sample is silence.
        writer.Write(Enumerable.Repeat((byte)128, samples).ToArray());
        writer.Flush();
        return stream.ToArray();
    }
}
