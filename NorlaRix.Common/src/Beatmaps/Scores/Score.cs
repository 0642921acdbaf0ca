using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;

namespace NorlaRix.Common.Beatmaps.Scores
{
    /// <summary>
    /// Result of one play, writable as a binary file (the .ddr replay file) and readable back.
    /// </summary>
    public class Score
    {
        public CommonBeatmap Beatmap;
        public string Username;
        /// <summary>
        /// The player's account id, "auto" for autoplay, empty when not signed in.
        /// </summary>
        public string UserID;
        public float Accuracy { get; set; }

        /// <summary>
        /// Average of the ruleset's score values over every scoring opportunity (notes and long-note
        /// ticks).
        /// </summary>
        public double OpportunityAccuracy { get; set; }
        /// <summary>
        /// The maximum combo that was achieved in the play.
        /// </summary>
        public int MaxCombo { get; set; }

        /// <summary>
        /// Combination of mods used in the play.
        /// </summary>
        public Mods Mods { get; set; }

        /// <summary>
        /// The score.
        /// </summary>
        public long Scorepts { get; set; }
        /// <summary>
        /// Count of the Miss judgement; 0 when there are no judgements.
        /// </summary>
        public int TotalMiss => Judgements != null && Judgements.TryGetValue(Judgement.Miss, out var miss) ? miss.Count : 0;
        public bool FullCombo { get; set; }

        /// <summary>
        /// Each judgement with its sub-judgement counts.
        /// </summary>
        public Dictionary<Judgement, SubJudgement> Judgements { get; set; }

        /// <summary>
        /// Null when the hit map is unknown (an online score); the ranking screen then shows no hit
        /// graphs.
        /// </summary>
        public HitMap HitMap { get; set; }

        /// <summary>
        /// Version 2 holds the current fields; files of another version are refused by Read.
        /// </summary>
        public const int SCORE_FILE_VERSION = 2;
        public DateTime PlayTime;

        public Replay Replay;
        public string Filename;

        /// <summary>
        /// With newPlay, the score is ready to record a play: every judgement starts at zero, the hit
        /// map is empty and the play counts as a full combo until a combo breaks. Otherwise every
        /// field is left for the caller to fill.
        /// </summary>
        public Score(bool newPlay)
        {
            if (!newPlay)
                return;

            Judgements = Enum.GetValues<Judgement>().ToDictionary(j => j, _ => new SubJudgement());
            HitMap = new HitMap();
            FullCombo = true;
        }

        public ScoreStatus Completed;

        public byte[] GetReplayData()
        {
            MemoryStream ms = new MemoryStream();

            using (BinaryWriter bw = new(ms))
            {
                // The version tag is written first so readers can check the format before parsing
                // the rest.
                bw.Write($"ddr{SCORE_FILE_VERSION}");

                // A null MD5, UserID or Username makes BinaryWriter throw here.
                bw.Write(Beatmap.BeatmapMD5);
                bw.Write(PlayTime.ToFileTimeUtc());
                bw.Write(UserID);
                bw.Write(Username);
                bw.Write(Accuracy);
                bw.Write(OpportunityAccuracy);
                bw.Write(MaxCombo);
                bw.Write(Scorepts);
                // Each judgement as its number and its Perfect, Good and Meh counts.
                bw.Write(Judgements.Count);
                foreach (var (judgement, sub) in Judgements)
                {
                    bw.Write((int)judgement);
                    bw.Write(sub.Perfect);
                    bw.Write(sub.Good);
                    bw.Write(sub.Meh);
                }
                bw.Write(FullCombo);
                bw.Write((int)Mods);
                bw.Write((int)Completed);

                // A flag first, so a score without a hit map reads back without one.
                bw.Write(HitMap != null);
                if (HitMap != null)
                {
                    bw.Write(HitMap.Count);
                    foreach (var (time, hit) in HitMap)
                    {
                        bw.Write(time);
                        bw.Write(hit);
                    }
                }

                if (Replay != null)
                {
                    // Frames are written only when a replay exists, so a file's length alone shows
                    // whether a replay was saved.
                    bw.Write((long)Replay.Frames.Count);
                    foreach (var frame in Replay.Frames.ToList())
                    {
                        bw.Write(frame.AudioTime);
                        // Inputs are written in key order without their keys, so readers rely on
                        // every frame having the same key set.
                        foreach (var input in frame.Inputs.OrderBy(s => s.Key))
                        {
                            bw.Write(input.Value);
                        }
                    }
                }
            }

            // The stream is read after the writer is disposed; ToArray still works on a closed
            // MemoryStream.
            return ms.ToArray();
        }

        public void Save(string folder)
        {
            // e.g. "user - artist - title [Hard] (05-03-2024 14-30).ddr"; two saves of the same
            // play in the same minute overwrite each other.
            string filename = $"{Username} - {Beatmap.Artist} - {Beatmap.Title} [{Beatmap.DifficultyName}] ({PlayTime.ToString("dd-MM-yyyy HH-mm")}).ddr";
            // Each character that is not allowed in a file name is replaced with "_".
            filename = string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
            using (BinaryWriter bw = new(File.Open(Path.Combine(folder, filename), FileMode.Create)))
            {
                // The same bytes as GetReplayData, so a saved file and an uploaded one are alike.
                bw.Write(GetReplayData());

                // The path is recorded only after the whole file has been written.
                Filename = Path.Combine(folder, filename);
            }
        }

        /// <summary>
        /// Reads a score written by GetReplayData or Save. The beatmap is not looked up here: its
        /// MD5 is handed back for the caller to find it. HitMap and Replay stay null when the file
        /// holds none; the replay's frames get the key set of Replay.EmptyInputs.
        /// </summary>
        /// <exception cref="InvalidDataException">The data is not a score of this file version.</exception>
        /// <exception cref="EndOfStreamException">The data is cut short.</exception>
        public static Score Read(Stream stream, out string beatmapMD5)
        {
            using (BinaryReader br = new(stream, System.Text.Encoding.UTF8, true))
            {
                string tag = br.ReadString();
                if (tag != $"ddr{SCORE_FILE_VERSION}")
                    throw new InvalidDataException($"Not a score file of version {SCORE_FILE_VERSION} (tag \"{tag}\").");

                beatmapMD5 = br.ReadString();
                Score score = new(false)
                {
                    PlayTime = DateTime.FromFileTimeUtc(br.ReadInt64()),
                    UserID = br.ReadString(),
                    Username = br.ReadString(),
                    Accuracy = br.ReadSingle(),
                    OpportunityAccuracy = br.ReadDouble(),
                    MaxCombo = br.ReadInt32(),
                    Scorepts = br.ReadInt64(),
                    Judgements = new Dictionary<Judgement, SubJudgement>()
                };

                int judgementCount = br.ReadInt32();
                for (int i = 0; i < judgementCount; i++)
                {
                    score.Judgements[(Judgement)br.ReadInt32()] = new SubJudgement
                    {
                        Perfect = br.ReadInt32(),
                        Good = br.ReadInt32(),
                        Meh = br.ReadInt32()
                    };
                }

                score.FullCombo = br.ReadBoolean();
                score.Mods = (Mods)br.ReadInt32();
                score.Completed = (ScoreStatus)br.ReadInt32();

                if (br.ReadBoolean())
                {
                    score.HitMap = new HitMap();
                    int hitCount = br.ReadInt32();
                    for (int i = 0; i < hitCount; i++)
                        score.HitMap.Add((br.ReadDouble(), br.ReadDouble()));
                }

                // As in the writer, a replay is there only when bytes remain.
                if (stream.Position < stream.Length)
                {
                    score.Replay = new Replay();
                    var keys = Replay.EmptyInputs().Keys.OrderBy(k => k).ToList();
                    long frameCount = br.ReadInt64();
                    for (long i = 0; i < frameCount; i++)
                    {
                        double time = br.ReadDouble();
                        var inputs = new Dictionary<int, bool>();
                        foreach (int key in keys)
                            inputs.Add(key, br.ReadBoolean());
                        score.Replay.AddFrame(time, inputs);
                    }
                }

                return score;
            }
        }

        /// <summary>
        /// The rank letter from the accuracy and the misses, with the full-combo mark.
        /// </summary>
        public ScoreRank Rank 
        {
            get
            {
                // Accuracy is stored as a percentage and compared here as a fraction, e.g. 95.5
                // becomes 0.955.
                float acc = Accuracy / 100;
                ScoreRankLetter rank;
                float sThreshold = 0;
                if (((int)Mods & 0) == 1)
                    sThreshold = 1f;
                else if (((int)Mods & 1) == 1)
                    sThreshold = 1f;
                else if (((int)Mods & 2) != 0)
                    sThreshold = 1f;
                else
                {
                    if (((int)Mods & 3) != 0 || ((int)Mods & 4) != 0 || ((int)Mods & 5) != 0 || ((int)Mods & 6) != 0 || ((int)Mods & 7) != 0)
                    {
                        // Here the threshold rises one step for every two misses.
                        switch (TotalMiss)
                        {
                            case 0:
                                sThreshold = 0.90f;
                                break;
                            case 1:
                            case 2:
                                sThreshold = 0.95f;
                                break;
                            case 3:
                            case 4:
                                sThreshold = 0.96f;
                                break;
                            case 5:
                            case 6:
                                sThreshold = 0.97f;
                                break;
                            case 7:
                            case 8:
                                sThreshold = 0.98f;
                                break;
                            case 9:
                            case 10:
                                sThreshold = 0.99f;
                                break;
                            default:
                                sThreshold = 1f;
                                break;
                        }
                    }
                    else
                    {
                        // Here each miss raises the threshold by 0.01, up to 1 after five misses.
                        switch (TotalMiss)
                        {
                            case 0:
                                sThreshold = 0.90f;
                                break;
                            case 1:
                                sThreshold = 0.95f;
                                break;
                            case 2:
                                sThreshold = 0.96f;
                                break;
                            case 3:
                                sThreshold = 0.97f;
                                break;
                            case 4:
                                sThreshold = 0.98f;
                                break;
                            case 5:
                                sThreshold = 0.99f;
                                break;
                            default:
                                sThreshold = 1f;
                                break;
                        }
                    }
                }
                // A play with no misses is graded only by accuracy, and SS needs exactly 100.
                if (TotalMiss == 0 && sThreshold != 1)
                {
                    if (acc == 1)
                    {
                        rank = ScoreRankLetter.SS;
                    }
                    else if (acc >= 0.90f)
                    {
                        rank = ScoreRankLetter.S;
                    }
                    else if (acc >= 0.80f)
                    {
                        rank = ScoreRankLetter.A;
                    }
                    else if (acc >= 0.70f)
                    {
                        rank = ScoreRankLetter.B;
                    }
                    else
                    {
                        rank = ScoreRankLetter.C;
                    }
                }
                else
                {
                    // With misses, S needs accuracy at or above the threshold, e.g. 3 misses in
                    // the per-miss table need 0.97.
                    if (acc >= sThreshold)
                    {
                        rank = ScoreRankLetter.S;
                    }
                    else if (acc >= 0.90f)
                    {
                        rank = ScoreRankLetter.A;
                    }
                    else if (acc >= 0.80f)
                    {
                        rank = ScoreRankLetter.B;
                    }
                    else if (acc >= 0.70f)
                    {
                        rank = ScoreRankLetter.C;
                    }
                    else
                    {
                        // D can occur only when there are misses; a play with no misses grades no
                        // lower than C.
                        rank = ScoreRankLetter.D;
                    }
                }

                return new ScoreRank(rank, FullCombo);
            }
        }

        /// <summary>
        /// Same rule as Rank but from a raw accuracy list; an empty list grades as full accuracy,
        /// giving SS.
        /// </summary>
        public static string ComputeRank(List<float> accList, int mods)
        {
            float acc = accList.Count > 0 ? accList.Average() / 100 : 1;
            string rank;
            float sThreshold = 0;
            // Misses are counted here from the list, not taken from a stored total.
            int totalMiss = accList.Count(s => s == 0);
            if ((mods & 0) == 1)
                sThreshold = 1f;
            else if ((mods & 1) == 1)
                sThreshold = 1f;
            else if ((mods & 2) != 0)
                sThreshold = 1f;
            else
            {
                if ((mods & 3) != 0 || (mods & 4) != 0 || (mods & 5) != 0 || (mods & 6) != 0 || (mods & 7) != 0)
                {
                    switch (totalMiss)
                    {
                        case 0:
                            sThreshold = 0.90f;
                            break;
                        case 1:
                        case 2:
                            sThreshold = 0.95f;
                            break;
                        case 3:
                        case 4:
                            sThreshold = 0.96f;
                            break;
                        case 5:
                        case 6:
                            sThreshold = 0.97f;
                            break;
                        case 7:
                        case 8:
                            sThreshold = 0.98f;
                            break;
                        case 9:
                        case 10:
                            sThreshold = 0.99f;
                            break;
                        default:
                            sThreshold = 1f;
                            break;
                    }
                }
                else
                {
                    switch (totalMiss)
                    {
                        case 0:
                            sThreshold = 0.90f;
                            break;
                        case 1:
                            sThreshold = 0.95f;
                            break;
                        case 2:
                            sThreshold = 0.96f;
                            break;
                        case 3:
                            sThreshold = 0.97f;
                            break;
                        case 4:
                            sThreshold = 0.98f;
                            break;
                        case 5:
                            sThreshold = 0.99f;
                            break;
                        default:
                            sThreshold = 1f;
                            break;
                    }
                }
            }
            if (totalMiss == 0 && sThreshold != 1)
            {
                if (acc == 1)
                {
                    rank = "SS";
                }
                else if (acc >= 0.90f)
                {
                    rank = "S";
                }
                else if (acc >= 0.80f)
                {
                    rank = "A";
                }
                else if (acc >= 0.70)
                {
                    rank = "B";
                }
                else
                {
                    rank = "C";
                }
            }
            else
            {
                if (acc >= sThreshold)
                {
                    rank = "S";
                }
                else if (acc >= 0.90f)
                {
                    rank = "A";
                }
                else if (acc >= 0.80f)
                {
                    rank = "B";
                }
                else if (acc >= 0.70)
                {
                    rank = "C";
                }
                else
                {
                    rank = "D";
                }
            }

            return rank;
        }
    }
}
