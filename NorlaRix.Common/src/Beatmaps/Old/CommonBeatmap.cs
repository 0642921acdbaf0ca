/*
 * Holds one beatmap's sections, each property tagged with its section name, and converts the
 * hit-object and event lines to typed lists and back through HitObjectParser and EventParser.
 * Setting RawEvents splits the parsed events into BPM, fever and speed lists by runtime type, and
 * reading it merges them back in offset order. The At lookups scan those lists and return defaults
 * while they are empty.
 */
using NorlaRix.Common.Beatmaps.Old.Parsers;
using NorlaRix.Common.Beatmaps.Old.Events;
using NorlaRix.Common.Beatmaps.Enums.Notes;

namespace NorlaRix.Common.Beatmaps.Old
{
    public class CommonBeatmap
    {
        [BeatmapHeader("General")]
        public General General { get; set; }

        [BeatmapHeader("Metadata")]
        public Metadata Metadata { get; set; }

        [BeatmapHeader("Difficulty")]
        public Difficulty Difficulty { get; set; }

        /// <summary>
        /// Reading serializes HitObjects line by line; setting replaces the whole list with one
        /// parsed note per line, in the given order.
        /// </summary>
        [BeatmapHeader("HitObjects", AllowAnyLines = true)]
        public string[] RawHitObjects
        {
            get
            {
                return HitObjects.Select(x => HitObjectParser.Serialize(x)).ToArray();
            }
            set
            {
                HitObjects = value.Select(x => HitObjectParser.Deserialize(x)).ToArray();
            }
        }

        [BeatmapHeader("Events", AllowAnyLines = true)]
        public string[] RawEvents
        {
            get
            {
                // OrderBy is stable, so events sharing an offset come out with BPM changes first,
                // then fevers, then speed changes.
                var all = new List<Event>();
                all.AddRange(BPMChanges);
                all.AddRange(Fevers);
                all.AddRange(SpeedChanges);
                return all.OrderBy(x => x.Offset).ToList().Select(x => EventParser.Serialize(x)).ToArray();
            }
            set
            {
                var rawList = value.Select(x => EventParser.Deserialize(x)).ToList();

                var newBpms = new List<BPMChange>();
                var newFevers = new List<Fever>();
                var newSpeeds = new List<SpeedChange>();

                // Events of any other type are dropped, and each list keeps the order of the lines
                // without sorting.
                foreach (var rawEvent in rawList)
                {
                    if (rawEvent is BPMChange bpm)
                        newBpms.Add(bpm);
                    else if (rawEvent is Fever fever)
                        newFevers.Add(fever);
                    else if (rawEvent is SpeedChange speed)
                        newSpeeds.Add(speed);
                }

                BPMChanges = newBpms;
                Fevers = newFevers;
                SpeedChanges = newSpeeds;
            }
        }

        public string BeatmapMD5 { get; set; }
        public string FilePath { get; set; }

        public int MaxCombo { get
            {
                // Short notes count one combo step and every other type counts two, e.g. three
                // short notes and one of another type give 5.
                return HitObjects.Select(x => x.Type == NoteType.Short ? 1 : 2).Sum();
            }
        }

        public IReadOnlyList<HitObject> HitObjects { get; private set; } = new List<HitObject>();
        public IReadOnlyList<BPMChange> BPMChanges { get; private set; } = new List<BPMChange>();
        public IReadOnlyList<Fever> Fevers { get; private set; } = new List<Fever>();
        public IReadOnlyList<SpeedChange> SpeedChanges { get; private set; } = new List<SpeedChange>();

        /// <summary>
        /// Only fevers strictly before offset count, and TakeWhile stops at the first one at or
        /// past it, so Fevers must be in ascending offset order. With fevers at 1000 (on) and 5000
        /// (off), 3000 gives true, while 1000 and 6000 give false.
        /// </summary>
        public bool IsFeverAt(int offset)
        {
            var reached = Fevers.TakeWhile(x => x.Offset < offset).ToArray();
            return (Fevers.Count > 0 && reached.Length != 0) && reached.Last().State;
        }

        /// <summary>
        /// Returns 1 when no speed change lies strictly before offset; otherwise returns the Speed
        /// of the latest change before it.
        /// </summary>
        public float GetSpeedMultiplierAt(int offset)
        {
            var reached = SpeedChanges.TakeWhile(x => x.Offset < offset).ToArray();
            if (SpeedChanges.Count <= 0)
                return 1;
            else
            {
                if (reached.Length == 0)
                    return 1;
                else
                {
                    return reached.Last().Speed;
                }
            }
        }

        /// <summary>
        /// Returns 60 when there are no BPM changes, and the first change's BPM before that change.
        /// With changes at 0 (120) and 2000 (180), offset 2000 gives 120 because the comparison is
        /// strict, and 2001 gives 180.
        /// </summary>
        public float GetBPMAt(int offset)
        {
            var reached = BPMChanges.TakeWhile(x => x.Offset < offset).ToArray();
            if (BPMChanges.Count <= 0)
                return 60;
            else
            {
                if (reached.Length == 0)
                    return BPMChanges.First().BPM;
                else
                {
                    return reached.Last().BPM;
                }
            }
        }

        /// <summary>
        /// Unlike GetBPMAt, this includes a change at exactly offset: with changes at 0 and 2000,
        /// offset 2000 gives 2000 and 1999 gives 0. With no changes it returns 0.
        /// </summary>
        public long GetLastBPMChangeOffsetAt(int offset)
        {
            var reached = BPMChanges.TakeWhile(x => x.Offset <= offset).ToArray();
            if (BPMChanges.Count <= 0)
                return 0;
            else
            {
                if (reached.Length == 0)
                    return BPMChanges.First().Offset;
                else
                {
                    return reached.Last().Offset;
                }
            }
        }
    }
}
