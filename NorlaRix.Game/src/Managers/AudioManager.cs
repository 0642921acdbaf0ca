/*
 * Runs music playback on top of the framework audio manager. It holds one loaded Track and answers
 * beat, BPM, speed and fever queries from the current difficulty's timing lists at the track's
 * time. StartSong and StopSong do the loading and rewinding that the transport methods rely on.
 * AlreadyPlayed works as a ring: random picks append to it, Prev rotates its tail to the front,
 * and once it is as long as the set list the oldest entry is replayed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Audio.Track;
using osu.Framework.Configuration.Tracking;
using osu.Framework.Extensions.EnumExtensions;
using osu.Framework.IO.Stores;
using osu.Framework.Platform;
using osu.Framework.Threading;

namespace NorlaRix.Game.Managers;

public partial class AudioManager : IDependencyInjectionCandidate
{
    [Resolved]
    private GameBase GameBase { get; set; }

    [Resolved]
    private Scheduler Scheduler { get; set; }

    [Resolved]
    private MapManager MapManager { get; set; }

    [Resolved]
    private OverlayManager Overlays { get; set; }

    [Resolved]
    private NativeStorage Storage { get; set; }

    [Resolved]
    private osu.Framework.Audio.AudioManager Audio { get; set; }

    /// <summary>
    /// Play history filled by StartNewRandomSong, newest last; entries are only rotated, never
    /// dropped.
    /// </summary>
    public List<BeatmapSet> AlreadyPlayed { get; } = [];
    public Track            CurrentTrack  { get; set; }

    public double AudioTime  => CurrentTrack?.CurrentTime ?? 0;
    public bool   IsRunning  => CurrentTrack?.IsRunning ?? false;
    public bool   IsFever    => IsRunning && MapManager.CurrentDiff.GetFevers().FindNearestBefore(s => s.StartTime, (int)Math.Floor(AudioTime))?.State == true;
    /// <summary>
    /// Falls back to 60 BPM when stopped or when no BPM change is found, so the beat math below
    /// still has a tempo.
    /// </summary>
    public float  CurrentBPM =>
        !IsRunning
            ? 60
            : MapManager.CurrentDiff.GetBPMChanges().FindNearestBefore(s => s.StartTime, (int)Math.Floor(AudioTime))?.BPM ?? 60;

    /// <summary>
    /// Start time of the BPM change in effect, used as the origin of the beat grid; 0 when stopped
    /// or none is found.
    /// </summary>
    public long CurrentBPMOffset => !IsRunning ? 0 : MapManager.CurrentDiff.GetBPMChanges().FindNearestBefore(s => s.StartTime, (int)Math.Floor(AudioTime)) is not { } bpmChange ? 0 : bpmChange.StartTime;
    public float CurrentSpeed =>
        !IsRunning
            ? 1f
            : MapManager.CurrentDiff.GetSpeedChanges().FindNearestBefore(s => s.StartTime, (int)Math.Floor(AudioTime))?.Speed ?? 1;

    /// <summary>
    /// Milliseconds per beat, truncated: 120 BPM gives 500.
    /// </summary>
    public int BpmLength        => (int)(60000 / CurrentBPM);
    /// <summary>
    /// At 120 BPM with advancement 0.25 this is (1 - 0.25) * 500 = 375 ms.
    /// </summary>
    public int TimeUntilNextBeat => (int)((1 - GetAdvancement()) * BpmLength);

    public string FormatBpm()
    {
        var bpmTab = MapManager.CurrentDiff.GetBPMChanges();
        // An empty list prints "0" instead of letting Min and Max throw.
        if (bpmTab.Count() == 0) return "0";

        float min = bpmTab.Min(x => x.BPM);
        float max = bpmTab.Max(x => x.BPM);
        return min != max ? $"{min} ~ {max}" : min.ToString();
    }

    public float GetAdvancement()
    {
        if (IsRunning)
        {
            // At 120 BPM with the change at 1000 ms and the track at 2250 ms: 1250 % 500 = 250, so
            // the phase is 0.5.
            var time = (int)(CurrentTrack.CurrentTime - CurrentBPMOffset);
            var bpm  = 60000 / CurrentBPM;
            return time % bpm / bpm;
        }

        // With no running track, wall-clock milliseconds give a phase that cycles once per second.
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 1000 / 1000f;
    }

    public void Next(bool showNotif = false)
    {
        Scheduler.Add(() =>
            {
                StopSong(MapManager.CurrentSet, true);
                StartNewRandomSong();
            }
        );

        // The alert is shown at once, before the scheduled switch has run.
        if (showNotif) Overlays.ShowAlert(GlobalStrings.Next, 1000);
    }

    public void Prev(bool showNotif = false)
    {
        // Unloading first makes StartSong find no track and load the current set again from the
        // top; this path returns before any alert.
        if (AlreadyPlayed.Count == 0)
        {
            StopSong(MapManager.CurrentSet, true);
            StartSong(MapManager.CurrentSet, false, false);
            return;
        }
        else
        {
            // Moves the newest entry to the front and plays the entry now last; a single entry is
            // simply replayed.
            var lastPlayed = AlreadyPlayed[^1];
            AlreadyPlayed.Remove(lastPlayed);
            AlreadyPlayed.Insert(0, lastPlayed);
            StartSong(AlreadyPlayed[^1], true, false);
        }

        if (showNotif) Overlays.ShowAlert(GlobalStrings.AudioPrevious, 1000);
    }

    public void Stop(bool showNotif = false)
    {
        StopSong(MapManager.CurrentSet, false);
        if (showNotif) Overlays.ShowAlert(GlobalStrings.AudioStop, 1000);
    }

    public void Play(bool showNotif = false)
    {
        // StartSong stops and seeks the kept track to 0, so Play restarts the song rather than
        // resuming it.
        if (CurrentTrack?.IsRunning ?? false) return;

        StartSong(MapManager.CurrentSet, true);
        if (showNotif) Overlays.ShowAlert(GlobalStrings.AudioPlay, 1000);
    }

    public void Pause(bool showNotif = false)
    {
        if (CurrentTrack?.IsRunning ?? false)
        {
            CurrentTrack?.Stop();
            if (showNotif) Overlays.ShowAlert(GlobalStrings.AudioPause, 1000);
        }
        else
        {
            CurrentTrack?.Start();
            if (showNotif) Overlays.ShowAlert(GlobalStrings.Play, 1000);
        }
    }

    public void StopSong(BeatmapSet set, bool unload)
    {
        // A null set leaves the current track untouched, even if it is playing.
        if (set == null) return;

        CurrentTrack?.Stop();
        CurrentTrack?.Seek(0);

        if (!unload) return;
        CurrentTrack?.Dispose();
        CurrentTrack = null;
    }

    public void StartSong(BeatmapSet set, bool force = false, bool beginAtPreview = false)
    {
        if (set == null) return;
        if (!force && IsRunning) return;

        // Unloads only when switching sets; the same set keeps its track, stopped and rewound.
        StopSong(MapManager.CurrentSet, MapManager.CurrentSet != set);

        if (MapManager.CurrentSet != set || CurrentTrack == null)
        {
            // Get track path use from StorageResourceProvider with backend NativeStorage
            CurrentTrack = Audio.GetTrackStore(new StorageBackedResourceStore(Storage.GetStorageForDirectory(Path.Combine(set.SetPath)))).Get(set.AudioFile);
        }

        MapManager.CurrentSet = set;
        // Keeps the chosen difficulty if it belongs to the new set, otherwise takes the set's
        // first beatmap.
        if (!set.Beatmaps.Contains(MapManager.CurrentDiff)) MapManager.CurrentDiff = set.Beatmaps[0];

        // Deferred, so CurrentTrack only runs once the scheduler processes this.
        Scheduler.Add(() => { CurrentTrack.Start(); });
    }
    
    public void StartNewRandomSong()
    {
        Scheduler.Add(() =>
            {
                // With no set installed there is nothing to play.
                if (MapManager.BeatmapSets.Count == 0) return;

                // Once the history is as long as the set list, the oldest entry moves to the end
                // and replays.
                if (AlreadyPlayed.Count == MapManager.BeatmapSets.Count)
                {
                    // Get first in the list
                    var oldestPlayed = AlreadyPlayed[0];
                    AlreadyPlayed.Remove(oldestPlayed);
                    AlreadyPlayed.Add(oldestPlayed);
                    StartSong(oldestPlayed, true);
                    return;
                }

                var random  = new Random();
                var isFound = false;
                var idx     = 0;

                // Draws indices until one names a set that is not in the history.
                while (!isFound)
                {
                    idx = random.Next(MapManager.BeatmapSets.Count);
                    if (!AlreadyPlayed.Contains(MapManager.BeatmapSets[idx])) isFound = true;
                }

                AlreadyPlayed.Add(MapManager.BeatmapSets[idx]);
                StartSong(MapManager.BeatmapSets[idx], true);
            }
        );
    }

    public void Resume()
    {
        // Starts from the current position; unlike Play it never rewinds.
        if (!IsRunning) CurrentTrack?.Start();
    }
}
