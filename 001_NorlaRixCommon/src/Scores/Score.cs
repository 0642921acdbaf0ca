using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace NorlaRix.Common.Scores
{
    /// <summary>
    /// Result of one play, built from per-note accuracy values and writable as a binary file.
    /// </summary>
    public class Score
    {
        public CommonBeatmap Beatmap;
        public string Username;
        public long UserID;
        public float Accuracy { get; set; }
        /// <summary>
        /// The maximum combo that was achieved in the play.
        /// </summary>
        public int MaxCombo { get; set; }

        /// <summary>
        /// Combination of mods used in the play.
        /// </summary>
        public int Mods { get; set; }

        /// <summary>
        /// The score.
        /// </summary>
        public long Scorepts { get; set; }
        public int TotalMiss { get; set; }
        public int TotalMeh { get; set; }
        public int TotalGood { get; set; }
        public int TotalPerfect { get; set; }
        public bool FullCombo { get; set; }

        public List<float> ListAcc { get; set; }
        public List<float> HitMap { get; set; }

        public const int SCORE_FILE_VERSION = 1;
        public DateTime PlayTime;

        public Replay Replay;
        public string Filename;

        public Score(CommonBeatmap beatmap, long userID, string username, bool fc, long score, int maxCombo,List<float> listAcc, List<float> hitMap, Replay replay, DateTime time, int mods)
        {
            Beatmap = beatmap;
            UserID = userID;
            Username = username;
            Mods = mods;

            // Average throws when listAcc is empty, so at least one judged note is required.
            Accuracy = listAcc.Average();
            MaxCombo = maxCombo;
            ListAcc = listAcc;
            // Judgements are counted by exact values 100, 66, 33 and 0; any other value is counted
            // in none of the four totals.
            TotalPerfect = ListAcc.Count(s => s == 100);
            TotalGood = ListAcc.Count(s => s == 66);
            TotalMeh = ListAcc.Count(s => s == 33);
            TotalMiss = ListAcc.Count(s => s == 0);

            Scorepts = score;

            HitMap = hitMap;

            FullCombo = fc;
            PlayTime = time;

            Replay = replay;

            Completed = 2;
        }

        public int Completed;

        public byte[] GetReplayData()
        {
            MemoryStream ms = new MemoryStream();

            using (BinaryWriter bw = new(ms))
            {
                // The version tag is written first so readers can check the format before parsing
                // the rest.
                bw.Write($"ddr{SCORE_FILE_VERSION}");

                // A null MD5 or Username makes BinaryWriter throw here.
                bw.Write(Beatmap.BeatmapMD5);
                bw.Write(PlayTime.ToFileTimeUtc());
                bw.Write(UserID);
                bw.Write(Username);
                bw.Write(Accuracy);
                bw.Write(MaxCombo);
                bw.Write(Scorepts);
                bw.Write(TotalPerfect);
                bw.Write(TotalGood);
                bw.Write(TotalMeh);
                bw.Write(TotalMiss);
                bw.Write(FullCombo);
                bw.Write(Mods);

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
            string filename = $"{Username} - {Beatmap.General.Artist} - {Beatmap.General.Title} [{Beatmap.General.DiffName}] ({PlayTime.ToString("dd-MM-yyyy HH-mm")}).ddr";
            // Each character that is not allowed in a file name is replaced with "_".
            filename = string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
            using (BinaryWriter bw = new(File.Open(Path.Combine(folder, filename), FileMode.Create)))
            {
                // This layout must match GetReplayData field for field so both produce the same
                // bytes.
                bw.Write($"ddr{SCORE_FILE_VERSION}");

                bw.Write(Beatmap.BeatmapMD5);
                bw.Write(PlayTime.ToFileTimeUtc());
                bw.Write(UserID);
                bw.Write(Username);
                bw.Write(Accuracy);
                bw.Write(MaxCombo);
                bw.Write(Scorepts);
                bw.Write(TotalPerfect);
                bw.Write(TotalGood);
                bw.Write(TotalMeh);
                bw.Write(TotalMiss);
                bw.Write(FullCombo);
                bw.Write(Mods);

                if (Replay != null)
                {
                    bw.Write((long)Replay.Frames.Count);
                    foreach (var frame in Replay.Frames.ToList())
                    {
                        bw.Write(frame.AudioTime);
                        foreach (var input in frame.Inputs.OrderBy(s => s.Key))
                        {
                            bw.Write(input.Value);
                        }
                    }
                }

                // The path is recorded only after the whole file has been written.
                Filename = Path.Combine(folder, filename);
            }
        }

        public string Rank 
        {
            get
            {
                // Accuracy is stored as a percentage and compared here as a fraction, e.g. 95.5
                // becomes 0.955.
                float acc = Accuracy / 100;
                string rank;
                float miss = 0;
                if ((Mods & 0) == 1)
                    miss = 1f;
                else if ((Mods & 1) == 1)
                    miss = 1f;
                else if ((Mods & 2) == 1)
                    miss = 1f;
                else
                {
                    if ((Mods & 3) == 1 || (Mods & 4) == 1 || (Mods & 5) == 1 || (Mods & 6) == 1 || (Mods & 7) == 1)
                    {
                        // Here the threshold rises one step for every two misses.
                        switch (TotalMiss)
                        {
                            case 0:
                                miss = 0.90f;
                                break;
                            case 1:
                            case 2:
                                miss = 0.95f;
                                break;
                            case 3:
                            case 4:
                                miss = 0.96f;
                                break;
                            case 5:
                            case 6:
                                miss = 0.97f;
                                break;
                            case 7:
                            case 8:
                                miss = 0.98f;
                                break;
                            case 9:
                            case 10:
                                miss = 0.99f;
                                break;
                            default:
                                miss = 1f;
                                break;
                        }
                    }
                    else
                    {
                        // Here each miss raises the threshold by 0.01, up to 1 after five misses.
                        switch (TotalMiss)
                        {
                            case 0:
                                miss = 0.90f;
                                break;
                            case 1:
                                miss = 0.95f;
                                break;
                            case 2:
                                miss = 0.96f;
                                break;
                            case 3:
                                miss = 0.97f;
                                break;
                            case 4:
                                miss = 0.98f;
                                break;
                            case 5:
                                miss = 0.99f;
                                break;
                            default:
                                miss = 1f;
                                break;
                        }
                    }
                }
                // A play with no misses is graded only by accuracy, and SS needs exactly 100.
                if (TotalMiss == 0 && miss != 1)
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
                    // With misses, S needs accuracy at or above the threshold, e.g. 3 misses in
                    // the per-miss table need 0.97.
                    if (acc >= miss)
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
                        // D can occur only when there are misses; a play with no misses grades no
                        // lower than C.
                        rank = "D";
                    }
                }

                return rank;
            }
        }

        /// <summary>
        /// Same rule as Rank but from a raw accuracy list; an empty list grades as full accuracy,
        /// giving SS.
        /// </summary>
        public static string ComputeRank(List<float> accList, int Mods)
        {
            float acc = accList.Count > 0 ? accList.Average() / 100 : 1;
            string rank;
            float miss = 0;
            // Misses are counted here from the list, not taken from a stored total.
            int TotalMiss = accList.Count(s => s == 0);
            if ((Mods & 0) == 1)
                miss = 1f;
            else if ((Mods & 1) == 1)
                miss = 1f;
            else if ((Mods & 2) == 1)
                miss = 1f;
            else
            {
                if ((Mods & 3) == 1 || (Mods & 4) == 1 || (Mods & 5) == 1 || (Mods & 6) == 1 || (Mods & 7) == 1)
                {
                    switch (TotalMiss)
                    {
                        case 0:
                            miss = 0.90f;
                            break;
                        case 1:
                        case 2:
                            miss = 0.95f;
                            break;
                        case 3:
                        case 4:
                            miss = 0.96f;
                            break;
                        case 5:
                        case 6:
                            miss = 0.97f;
                            break;
                        case 7:
                        case 8:
                            miss = 0.98f;
                            break;
                        case 9:
                        case 10:
                            miss = 0.99f;
                            break;
                        default:
                            miss = 1f;
                            break;
                    }
                }
                else
                {
                    switch (TotalMiss)
                    {
                        case 0:
                            miss = 0.90f;
                            break;
                        case 1:
                            miss = 0.95f;
                            break;
                        case 2:
                            miss = 0.96f;
                            break;
                        case 3:
                            miss = 0.97f;
                            break;
                        case 4:
                            miss = 0.98f;
                            break;
                        case 5:
                            miss = 0.99f;
                            break;
                        default:
                            miss = 1f;
                            break;
                    }
                }
            }
            if (TotalMiss == 0 && miss != 1)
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
                if (acc >= miss)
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
