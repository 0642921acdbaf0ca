/*
 * Tests that a Score survives being written and read back. A fully filled score is saved to a
 * folder, or turned into bytes by GetReplayData, then read by Score.Read, which also returns the
 * beatmap MD5 stored in the file, and compared field by field. A header from another version or
 * cut-short data must throw instead of giving a partial score. The other tests check how
 * SubJudgement sorts offsets into Perfect, Good and Meh thirds, and how rank letters follow from
 * accuracy, misses and mods.
 */
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;

namespace NorlaRix.Tests;

public class ScoreTests
{
    /// <summary>
    /// Every saved part gets a non-default value, including two mods combined as flags, so any
    /// field the writer or reader skipped would show up as a mismatch.
    /// </summary>
    private static Score PlayedScore()
    {
        var score = new Score(true)
        {
            Beatmap = new CommonBeatmap { BeatmapMD5 = "0cc175b9c0f1b6a831c399e269772661", Title = "Song", Artist = "Band", DifficultyName = "Hard" },
            Username = "player",
            UserID = "5f1c",
            Accuracy = 97.25f,
            OpportunityAccuracy = 0.93,
            MaxCombo = 412,
            Scorepts = 951234,
            Mods = Mods.Hidden | Mods.Mirror,
            PlayTime = new DateTime(2024, 3, 5, 14, 30, 12, DateTimeKind.Utc),
            Completed = ScoreStatus.Ok,
            Replay = new Replay()
        };
        // Per the third-of-the-band rule, 0.9 counts as a Flawless Meh.
        score.Judgements[Judgement.Flawless].Increment(0.9);
        // SubJudgement(3) counts three hits as Perfect, the same way SubJudgement(4) adds four
        // Perfects in the test below.
        score.Judgements[Judgement.Great] += new SubJudgement(3);
        // An offset of 0.1 counts as a Poor Perfect.
        score.Judgements[Judgement.Poor].Increment(0.1);
        score.HitMap.Add((1200.5, -0.25));
        // An offset of 1 is the top edge of the band.
        score.HitMap.Add((1800, 1));

        // Frames as the game records them: one state per input setting, keys 1 to 14.
        var pressed = Replay.EmptyInputs();
        // Keys 1 and 13 are pressed in the second frame. Inputs are compared below as joined
        // strings, so every key's state must come back in order.
        pressed[1] = pressed[13] = true;
        score.Replay.AddFrame(1199.9, Replay.EmptyInputs());
        score.Replay.AddFrame(1216.6, pressed);
        return score;
    }

    private static Score ReadBack(byte[] data, out string md5) => Score.Read(new MemoryStream(data), out md5);

    [Fact]
    public void SavedScoreReadsBackWhole()
    {
        var score = PlayedScore();
        var folder = Directory.CreateTempSubdirectory().FullName;

        score.Save(folder);
        Score back;
        string md5;
        using (var file = File.OpenRead(score.Filename))
            back = Score.Read(file, out md5);

        Assert.Equal(score.Beatmap.BeatmapMD5, md5);
        // The name is built from username, artist, title, difficulty and play time
        // (day-month-year, hours and minutes), and ends in .ddr.
        Assert.Equal("player - Band - Song [Hard] (05-03-2024 14-30).ddr", Path.GetFileName(score.Filename));
        // The saved file holds exactly the bytes that GetReplayData returns.
        Assert.Equal(score.GetReplayData(), File.ReadAllBytes(score.Filename));
        Assert.Equal((score.Username, score.UserID, score.Accuracy, score.OpportunityAccuracy, score.MaxCombo, score.Scorepts, score.FullCombo, score.Mods, score.PlayTime, score.Completed),
            (back.Username, back.UserID, back.Accuracy, back.OpportunityAccuracy, back.MaxCombo, back.Scorepts, back.FullCombo, back.Mods, back.PlayTime, back.Completed));
        Assert.Equal(score.Judgements.Select(j => (j.Key, j.Value.Perfect, j.Value.Good, j.Value.Meh)),
            back.Judgements.Select(j => (j.Key, j.Value.Perfect, j.Value.Good, j.Value.Meh)));
        Assert.Equal(score.HitMap, back.HitMap);
        Assert.Equal(score.Replay.Frames.Select(f => (f.AudioTime, string.Join(",", f.Inputs))),
            back.Replay.Frames.Select(f => (f.AudioTime, string.Join(",", f.Inputs))));

        Directory.Delete(folder, true);
    }

    [Fact]
    public void ScoreWithoutReplayOrHitMapReadsBackWithout()
    {
        var score = PlayedScore();
        // A missing replay and a missing hit map must read back as null, not as empty collections.
        score.Replay = null;
        score.HitMap = null;

        var back = ReadBack(score.GetReplayData(), out var md5);

        Assert.Equal(score.Beatmap.BeatmapMD5, md5);
        Assert.Null(back.Replay);
        Assert.Null(back.HitMap);
    }

    [Fact]
    public void FileOfAnotherVersionIsRefused()
    {
        var data = new MemoryStream();
        using (var writer = new BinaryWriter(data))
        {
            // This header names a version other than the current one, so reading stops with
            // InvalidDataException; cut-short data throws EndOfStreamException instead.
            writer.Write("ddr1");
            writer.Write("0cc175b9c0f1b6a831c399e269772661");
        }

        Assert.Throws<InvalidDataException>(() => ReadBack(data.ToArray(), out _));
    }

    [Fact]
    public void CutShortFileIsRefused()
    {
        var data = PlayedScore().GetReplayData();

        // Cut inside the judgements, then inside the last replay frame.
        Assert.Throws<EndOfStreamException>(() => ReadBack(data[..100], out _));
        // Even dropping just the last three bytes fails, so the reader needs every byte of the
        // final frame.
        Assert.Throws<EndOfStreamException>(() => ReadBack(data[..^3], out _));
    }

    [Fact]
    public void SubJudgementCountsHitsByThirdOfTheBand()
    {
        // The thirds include their lower bound: 0 and 0.329 are Perfect, 0.33 and 0.659 Good, 0.66
        // and 1 Meh.
        var sub = new SubJudgement();
        foreach (var offset in new[] { 0, 0.329, 0.33, 0.659, 0.66, 1 })
            sub.Increment(offset);

        // Adding SubJudgement(4) adds four Perfects: 2 + 4 = 6, and the count becomes 6 + 2 + 2 =
        // 10.
        var total = sub + new SubJudgement(4);

        Assert.Equal((2, 2, 2), (sub.Perfect, sub.Good, sub.Meh));
        Assert.Equal((6, 2, 2, 10), (total.Perfect, total.Good, total.Meh, total.Count));
    }

    [Theory]
    [InlineData(100f, 0, ScoreRankLetter.SS)]
    [InlineData(99.99f, 0, ScoreRankLetter.S)]
    [InlineData(90f, 0, ScoreRankLetter.S)]
    [InlineData(89.99f, 0, ScoreRankLetter.A)]
    [InlineData(80f, 0, ScoreRankLetter.A)]
    [InlineData(70f, 0, ScoreRankLetter.B)]
    [InlineData(69.99f, 0, ScoreRankLetter.C)]
    // With misses S needs a higher accuracy: 95% for one miss, 97% for three.
    [InlineData(95f, 1, ScoreRankLetter.S)]
    [InlineData(94.99f, 1, ScoreRankLetter.A)]
    [InlineData(96.99f, 3, ScoreRankLetter.A)]
    [InlineData(100f, 6, ScoreRankLetter.S)]
    [InlineData(69.99f, 1, ScoreRankLetter.D)]
    public void RankLetterFollowsAccuracyAndMisses(float accuracy, int misses, ScoreRankLetter letter)
    {
        var score = new Score(true) { Accuracy = accuracy };
        score.Judgements[Judgement.Miss] = new SubJudgement(misses);

        // Traced through the data: 99.99% with no miss is S, and 100% with six misses is S too, so
        // any miss rules out SS; 69.99% gives C with no miss but D with one.
        Assert.Equal(letter, score.Rank.RankLetterType);
    }

    [Fact]
    public void SlowMoAndOneSideRankWithTheirOwnThresholds()
    {
        // SlowMo caps a flawless play at S, as NoFail does; OneSide raises the threshold only every
        // two misses, so two misses at 95% still give S.
        var slowMo = new Score(true) { Accuracy = 100, Mods = Mods.SlowMo };
        var oneSide = new Score(true) { Accuracy = 95, Mods = Mods.OneSide };
        oneSide.Judgements[Judgement.Miss] = new SubJudgement(2);
        // Forty 100s and two 0s average about 95.24%. That is enough for S under OneSide, but not
        // with the normal threshold for two misses.
        var twoMisses = Enumerable.Repeat(100f, 40).Concat([0f, 0f]).ToList();

        Assert.Equal(ScoreRankLetter.S, slowMo.Rank.RankLetterType);
        Assert.Equal(ScoreRankLetter.S, oneSide.Rank.RankLetterType);
        Assert.Equal("S", Score.ComputeRank([100f], (int)Mods.SlowMo));
        Assert.Equal("S", Score.ComputeRank(twoMisses, (int)Mods.OneSide));
        Assert.Equal("A", Score.ComputeRank(twoMisses, (int)Mods.None));
    }

    [Fact]
    public void RankCarriesFullCombo()
    {
        var score = new Score(true) { Accuracy = 100 };
        // Rank follows a later change to FullCombo, so it is not fixed when the score is built.
        Assert.True(score.Rank.FullCombo);

        score.FullCombo = false;
        Assert.False(score.Rank.FullCombo);
    }
}
