/*
 * Replays recorded key frames against a beatmap's hit objects to rebuild judgements, a hit map and
 * live combo and health, and can also build an auto-play replay. The constructor binds the score
 * to the ruleset and prepares its timing windows, and every scoring path asks that ruleset for
 * judgements and score values. GenerateAutoHitmap writes Score.Replay, which EmulateLive and
 * EmulateScore then read frame by frame in time order. EmulateLive works on the on-screen note
 * objects up to a given time and feeds combo, health and Ruleset.Opportunities. EmulateScore works
 * on raw hit objects over the whole replay and writes its results back to the score, and both
 * paths share this instance's Judgements and HitMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers.Rulesets;
using NorlaRix.Game.UI.Elements.Gameplay;

namespace NorlaRix.Game.Managers.Scores
{
    public class ScoreEmulator
    {
        public Score Score { get; }
        public IRuleset Ruleset { get; }
        /// <summary>
        /// Entries are (time, offset) pairs. The offset is the hit error divided by TotalHitWindow
        /// and clamped to -1..1, with -1 for an early long-note release and +1 for an expired note.
        /// </summary>
        public HitMap HitMap { get; } = new();
        /// <summary>
        /// The constructor fills this with one entry per judgement, so the += updates below never
        /// meet a missing key.
        /// </summary>
        public Dictionary<Judgement, SubJudgement> Judgements { get; set; }
        public int LiveCombo { get; set; } = 0;
        /// <summary>
        /// Kept between 0 and 1000000 by the hit and miss paths.
        /// </summary>
        public long LiveHealth { get; set; } = 0;
        public float LiveAcc { get; set; } = 0;

        /// <summary>
        /// Health gain per non-Miss hit, on a 0..1000000 scale: two full bars spread across all
        /// scoring opportunities. With 400 opportunities, 2/400*1000000 = 5000 per hit. A zero
        /// TotalOpportunities divides by zero before the int cast.
        /// </summary>
        protected int HealthPop => (int)(2f / Ruleset.TotalOpportunities * 1000000f);
        /// <summary>
        /// A miss costs twice what a good hit restores, so with 400 opportunities a
        /// drop is 10000.
        /// </summary>
        protected int HealthDrop => HealthPop * 2;

        public ScoreEmulator(Score score, IRuleset ruleset)
        {
            Score = score;
            Ruleset = ruleset;
            // The ruleset is bound to this score before its timing is computed.
            Ruleset.Score = score;
            // Rate mods scale the timing windows: Speedrun uses 1.5 and SlowMo 0.75.
            // Speedrun is tested first, so it wins if both flags are set.
            float timeMultiplier = 1f;
            if (Score.Mods.HasFlag(Mods.Speedrun))
                timeMultiplier = 1.5f;
            else if (Score.Mods.HasFlag(Mods.SlowMo))
                timeMultiplier = .75f;
            // Timing is computed only when the ruleset has no window yet, so a ruleset that
            // already has one keeps it and this timeMultiplier is not applied.
            if (Ruleset.TotalHitWindow == 0f)
                Ruleset.ComputeSensivityTiming(Score.Beatmap.Sensitivity, timeMultiplier);
            Judgements = new Dictionary<Judgement, SubJudgement>()
            {
                [Judgement.Flawless] = new(),
                [Judgement.Perfect] = new(),
                [Judgement.Great] = new(),
                [Judgement.Fair] = new(),
                [Judgement.Poor] = new(),
                [Judgement.Miss] = new()
            };
        }

        /// <summary>
        /// Builds an auto-play Score.Replay, replacing any existing one. Each hit object becomes a
        /// press and a release event, events close together merge into one frame, and keys are
        /// assigned so that a lane's presses move across its key set. Always returns true.
        /// </summary>
        public bool GenerateAutoHitmap()
        {
            Score.Replay = new();
            var objectList = new List<(double, bool, HitObject)>();
            foreach (var hit in Score.Beatmap.HitObjects)
            {
                objectList.Add((hit.StartTime, true, hit));
                // Release time is start plus length, and normal notes hold an extra 70. A
                // zero-length normal note at 1000 gives events at 1000 and 1070, which fall in
                // separate frames.
                objectList.Add((hit.StartTime + hit.Length + (hit.Type == NoteType.Normal ? 70 : 0), false, hit));
            }
            // OrderBy is stable, so events sharing a time keep the press-before-release order in
            // which they were added.
            objectList = objectList.OrderBy(s => s.Item1).ToList();
            var groupedSessions = new List<List<(double, bool, HitObject)>>();
            var buffer = new List<(double, bool, HitObject)>();
            if (objectList.Count > 0)
            {
                buffer.Add(objectList[0]);
                for (int i = 1; i < objectList.Count; i++)
                {
                    var currItem = objectList[i];
                    double currStartTime = currItem.Item1;
                    double lastEndTime = buffer.Last().Item1;
                    // The gap is measured from the latest event already in the group, so a chain
                    // of events each within 16 of the previous one forms one group however long it
                    // runs. Events at 1000, 1010 and 1024 merge, while one at 1041 starts a new
                    // group.
                    if (currStartTime - lastEndTime <= 16)
                    {
                        buffer.Add(currItem);
                    }
                    else
                    {
                        groupedSessions.Add(new List<(double, bool, HitObject)>(buffer));
                        buffer.Clear();
                        buffer.Add(currItem);
                    }
                }
                if (buffer.Count > 0)
                    groupedSessions.Add(new List<(double, bool, HitObject)>(buffer));
            }
            // Current held state of every key. It carries over between groups, so a long note's
            // key stays down in every frame until its release group.
            var handlingKeys = InputConfigManager.GetEmptyInput();
            // Remembers which key pressed each hit object so that its release lifts the same key.
            Dictionary<HitObject, InputSettings> hitObjectsHandle = new();
            // Recently released keys, each with the time until which it is avoided: release time
            // plus 130.
            var naturalFlowKeys = new List<(InputSettings, double)>();
            double shiftTimes = 130;
            foreach (var group in groupedSessions)
            {
                // Drops cooldowns that ended before this group starts. A key released at 1070 is
                // kept until 1200 and becomes free again for groups starting after 1200.
                naturalFlowKeys.RemoveAll(s => s.Item2 < group.First().Item1);
                // Keys released within this group. The group emits one frame holding only its
                // final state, so pressing one of these again here would hide its release.
                var usedKeys = new List<InputSettings>();
                foreach (var (time, isPress, hit) in group)
                {
                    var position = hit.Position;
                    if (isPress)
                    {
                        // Picks the first key of the note's lane set that is up, was not released
                        // in this group and is not cooling down.
                        var pressedKey = (position == NotePosition.Top ? InputConfigManager.AllKeysUpper : InputConfigManager.AllKeysLower)
                            .FirstOrDefault(s => !handlingKeys[s] && !usedKeys.Contains(s) && naturalFlowKeys.All(k => k.Item1 != s));
                        
                        // If every key is cooling down, the cooldown rule is dropped and only held
                        // keys and keys released in this group are skipped.
                        if (pressedKey == InputSettings.None) // can not find any correct/free key
                            pressedKey = (position == NotePosition.Top ? InputConfigManager.AllKeysUpper : InputConfigManager.AllKeysLower)
                            .FirstOrDefault(s => !handlingKeys[s] && !usedKeys.Contains(s));
                        handlingKeys[pressedKey] = true;
                        hitObjectsHandle[hit] = pressedKey;
                        
                    }
                    else
                    {
                        var releasedKey = hitObjectsHandle[hit];
                        handlingKeys[releasedKey] = false;
                        usedKeys.Add(releasedKey);
                        naturalFlowKeys.Add((releasedKey, time + shiftTimes));
                    }
                }
                // Emits one frame per group at its earliest time, holding the key state after all
                // of the group's events.
                Score.Replay.AddFrame(group.First().Item1, InputConfigManager.FromInputDictToIntDict(handlingKeys));
            }
            return true;
        }

        /// <summary>
        /// Rebuilds live state at time by resetting every note and replaying all frames up to time.
        /// Combo, health, opportunities, Judgements and HitMap are reset on each call.
        /// </summary>
        public bool EmulateLive(double time, ref List<INote> topElements, ref List<INote> bottomElements, ref List<INote> expired)
        {
            // A null replay is treated as empty, which makes the method return false.
            var replay = Score.Replay ?? new();
            // These resets run before the frame check, so even a replay with no frames clears
            // combo, health, hit map and judgements.
            Ruleset.Opportunities = new List<double>();
            LiveCombo = 0;
            LiveHealth = 0;
            HitMap.Clear();
            // Each judgement key is kept but given a fresh SubJudgement.
            Judgements = Judgements.ToDictionary(j => j.Key, _ => new SubJudgement());

            var currSet = InputConfigManager.FromIntDictToInputDict(Replay.EmptyInputs());
            var prevSet = InputConfigManager.FromIntDictToInputDict(Replay.EmptyInputs());
            if (replay.Frames.Count == 0) return false;

            // Acts only when a key's state differs from the previous frame. A press judges the
            // lane's first unhandled note, and a release judges the long note this key is holding.
            void HandleNote(Dictionary<InputSettings, bool> prevFrame, InputSettings set, Dictionary<InputSettings, bool> handlingKeys, ref List<INote> elements, ref List<INote> expired, double audioTime)
            {
                if (prevFrame[set] != handlingKeys[set])
                {
                    if (handlingKeys[set])
                    {
                        // The lane lists are sorted by Offset, so this is the earliest note not
                        // already held.
                        var rightNote = elements.FirstOrDefault(s => s.Handling == InputSettings.None);
                        if (rightNote == null) return;
                        var hitOffset = rightNote.Offset - audioTime;
                        var normalizeOffset = Math.Abs(hitOffset);
                        // When the ruleset gives no judgement for this distance, the press is
                        // ignored and the note stays for a later press or for expiry.
                        if (!Ruleset.ComputeJudgement(normalizeOffset, out var judgement))
                            return;
                        // A positive value means the press came before the note. With a window of
                        // 150, a note at 1000 pressed at 940 logs 60/150 = 0.4; pressed at 1300 it
                        // logs -1 after clamping.
                        HitMap.Add((audioTime, Math.Clamp(hitOffset / Ruleset.TotalHitWindow, -1, 1)));
                        // A Miss lowers health by HealthDrop, floored at 0. Any other judgement
                        // adds HealthPop, capped at 1000000.
                        LiveHealth = judgement == Judgement.Miss ? Math.Max(0, LiveHealth - HealthDrop) : Math.Min(1000000, LiveHealth + HealthPop);
                        if (Ruleset.IncrementCombo(judgement))
                        {
                            LiveCombo += 1;
                        }
                        else
                            LiveCombo = 0;
                        Ruleset.Opportunities.Add(Ruleset.GetScoreValue(normalizeOffset, out var subJudgement));
                        Judgements[judgement] += subJudgement;
                        // A long note stays in the lane, marked with the holding key so its
                        // release can find it. Other notes leave the lane for expired.
                        if (rightNote is LongNote ln)
                        {
                            rightNote.Handling = set;
                            ln.SilentHit();
                        }
                        else
                        {
                            elements.Remove(rightNote);
                            rightNote.SilentSkip();
                            expired.Add(rightNote);
                        }
                    }
                    else
                    {
                        // Only a long note held by this key is released. If the held note is not a
                        // LongNote, the cast gives null and nothing happens.
                        var ln = elements.FirstOrDefault(s => s.Handling == set) as LongNote;
                        if (ln == null) return;
                        var hitOffset = ln.Offset + ln.Length - audioTime;
                        var normalizeOffset = Math.Abs(hitOffset);
                        // Releasing more than one window before the tail ends the long note early.
                        // It is logged as -1 and all its ticks score as at the edge of the window.
                        if (audioTime < ln.Offset + ln.Length - Ruleset.TotalHitWindow)
                        {
                            elements.Remove(ln);
                            ln.SilentSkip();
                            expired.Add(ln);
                            HitMap.Add((audioTime, -1));
                            LiveCombo = 0;
                            LiveHealth = Math.Max(0, LiveHealth - HealthDrop);
                            // Every tick of the dropped note is scored as if hit at the window
                            // edge.
                            for (int i = 0; i < ln.TotalTicks; i++)
                            {
                                Ruleset.Opportunities.Add(Ruleset.GetScoreValue(Ruleset.TotalHitWindow, out _));
                            }
                        }
                        else
                        {
                            if (!Ruleset.ComputeJudgement(normalizeOffset, out var judgement))
                                return;
                            HitMap.Add((audioTime, Math.Clamp(hitOffset / Ruleset.TotalHitWindow, -1, 1)));
                            LiveHealth = judgement == Judgement.Miss ? Math.Max(0, LiveHealth - HealthDrop) : Math.Min(1000000, LiveHealth + HealthPop);
                            if (Ruleset.IncrementCombo(judgement))
                            {
                                LiveCombo += 1;
                            }
                            else
                                LiveCombo = 0;
                            elements.Remove(ln);
                            ln.SilentSkip();
                            expired.Add(ln);
                            Ruleset.Opportunities.Add(Ruleset.GetScoreValue(normalizeOffset, out var subJudgement));
                            Judgements[judgement] += subJudgement;

                            // A tail released within the window scores each of its ticks at offset
                            // 0.
                            for (int i = 0; i < ln.TotalTicks; i++)
                            {
                                Ruleset.Opportunities.Add(Ruleset.GetScoreValue(0, out _));
                            }
                        }
                    }
                }
            }
            {
                // Handle time-up notes
                void HandleClearer(double audioTime, ref List<INote> gameplayNotes, ref List<INote> expired)
                {
                    // Expired notes are gathered first and removed afterwards, since removing from
                    // a List while iterating over it throws.
                    List<INote> temp = new();
                    foreach (var s in gameplayNotes)
                    {
                        if (s.Handling == InputSettings.None)
                        {
                            // An unheld note expires one window after its offset, and a held one
                            // only one window after its tail. With a window of 150, an unheld note
                            // at 1000 expires at any time after 1150.
                            if (audioTime > s.Offset + Ruleset.TotalHitWindow)
                            {
                                temp.Add(s);
                            }
                        }
                        else
                        {
                            if (audioTime > s.Offset + s.Length + Ruleset.TotalHitWindow)
                            {
                                temp.Add(s);
                            }
                        }
                    }
                    foreach (var s in temp)
                    {
                        gameplayNotes.Remove(s);
                        expired.Add(s);
                        s.SilentSkip();
                        // Expired notes are logged at their deadline with +1 and counted as
                        // a Miss. A long note is logged and penalised a second time for its
                        // tail.
                        HitMap.Add((s.Offset + s.Length + Ruleset.TotalHitWindow, 1));
                        LiveCombo = 0;
                        LiveHealth = Math.Max(0, LiveHealth - HealthDrop);
                        Ruleset.Opportunities.Add(Ruleset.GetScoreValue(Ruleset.TotalHitWindow, out _));
                        Judgements[Judgement.Miss] += new SubJudgement(1);

                        if (s is LongNote ln)
                        {
                            HitMap.Add((s.Offset + s.Length + Ruleset.TotalHitWindow, 1));
                            Judgements[Judgement.Miss] += new SubJudgement(1);
                            LiveHealth = Math.Max(0, LiveHealth - HealthDrop);
                            for (int i = 0; i < ln.TotalTicks; i++)
                            {
                                Ruleset.Opportunities.Add(Ruleset.GetScoreValue(Ruleset.TotalHitWindow, out _));
                            }
                        }
                    }
                }
                // Notes expired on an earlier call go back to their lanes. Every lane note is then
                // rolled back and its passed ticks cleared, so the replay below starts from an
                // untouched chart.
                topElements.AddRange(expired.Where(s => s.NotePosition == NotePosition.Top));
                topElements.ForEach(s =>
                {
                    s.Rollback();
                    if (s is LongNote ln)
                        ln.PassedTicks = 0;
                });
                bottomElements.AddRange(expired.Where(s => s.NotePosition == NotePosition.Bottom));
                bottomElements.ForEach(s =>
                {
                    s.Rollback();
                    if (s is LongNote ln)
                        ln.PassedTicks = 0;
                });
                expired.Clear();
                expired.ForEach(s =>
                {
                    s.Rollback();
                    if (s is LongNote ln)
                        ln.PassedTicks = 0;
                });

                // Re-sorting after the expired notes are put back keeps the earliest note first
                // for HandleNote.
                topElements = topElements.OrderBy(s => s.Offset).ToList();
                bottomElements = bottomElements.OrderBy(s => s.Offset).ToList();
                // Only frames at or before time are replayed, in time order.
                foreach (var frame in Score.Replay.Frames.OrderBy(s => s.AudioTime).TakeWhile(s => s.AudioTime <= time))
                {
                    var audioTime = frame.AudioTime;
                    currSet = InputConfigManager.FromIntDictToInputDict(frame.Inputs);
                    // Expiry runs before input in each frame, so a note whose window has already
                    // passed counts as a Miss and is not hit by this frame's press.
                    HandleClearer(audioTime, ref topElements, ref expired);
                    HandleClearer(audioTime, ref bottomElements, ref expired);
                    // Upper keys act only on top notes and lower keys only on bottom notes. Keys
                    // pressed in the same frame take successive notes, in key order.
                    foreach (var set in InputConfigManager.AllKeysUpper)
                    {
                        HandleNote(prevSet, set, currSet, ref topElements, ref expired, audioTime);
                    }
                    foreach (var set in InputConfigManager.AllKeysLower)
                    {
                        HandleNote(prevSet, set, currSet, ref bottomElements, ref expired, audioTime);
                    }
                    // The next frame's changes are measured against this one.
                    prevSet = currSet;
                }
            }

            // The lists are returned to the caller sorted by offset.
            expired = expired.OrderBy(s => s.Offset).ToList();
            topElements = topElements.OrderBy(s => s.Offset).ToList();
            bottomElements = bottomElements.OrderBy(s => s.Offset).ToList();
            return true;
        }

        /// <summary>
        /// Scores the whole replay against the beatmap's hit objects and writes judgements and the
        /// hit map onto the score. Returns false for a missing or empty replay. Unlike EmulateLive,
        /// it does not touch combo, health or opportunities.
        /// </summary>
        public bool EmulateScore()
        {
            if ((Score.Replay ?? new()).Frames.Count == 0) return false;
            // Each lane is a list of (hit object, holding key) tuples, where None means the object
            // has not been pressed yet.
            var gameplayTop = Score.Beatmap.HitObjects.Where(s => s.Position == NotePosition.Top).Select(s => (s, InputSettings.None)).ToList();
            var gameplayBottom = Score.Beatmap.HitObjects.Where(s => s.Position == NotePosition.Bottom).Select(s => (s, InputSettings.None)).ToList();


            var currSet = InputConfigManager.FromIntDictToInputDict(Replay.EmptyInputs());
            var prevSet = InputConfigManager.FromIntDictToInputDict(Replay.EmptyInputs());

            void HandleNote(Dictionary<InputSettings, bool> prevFrame, InputSettings set, Dictionary<InputSettings, bool> handlingKeys, List<ValueTuple<HitObject, InputSettings>> elements, double audioTime)
            {
                if (prevFrame[set] != handlingKeys[set])
                {
                    if (handlingKeys[set])
                    {
                        // When no tuple matches, FirstOrDefault returns a default tuple with a
                        // null object and IndexOf gives -1. The null check below then returns.
                        var rightNote = elements.FirstOrDefault(s => s.Item2 == InputSettings.None);
                        int index = elements.IndexOf(rightNote);
                        if (rightNote.Item1 == null) return;
                        var hitOffset = rightNote.Item1.StartTime - audioTime;
                        var normalizeOffset = Math.Abs(hitOffset);
                        if (!Ruleset.ComputeJudgement(normalizeOffset, out var judgement))
                            return;
                        HitMap.Add((audioTime, Math.Clamp(hitOffset / Ruleset.TotalHitWindow, -1, 1)));

                        // Only the sub-judgement is used; the score value itself is discarded
                        // here.
                        Ruleset.GetScoreValue(normalizeOffset, out var subJudgement);
                        Judgements[judgement] += subJudgement;
                        // Ongoing notes stay held until release. The tuple is a value, so the
                        // holding key is written back at its index instead of being changed in
                        // place.
                        if (rightNote.Item1.Type == NoteType.Ongoing)
                        {
                            elements[index] = (rightNote.Item1, set);
                        }
                        else
                        {
                            elements.Remove(rightNote);
                        }
                    }
                    else
                    {
                        var ln = elements.FirstOrDefault(s => s.Item2 == set);
                        if (ln.Item1 == null) return;
                        var hitOffset = ln.Item1.StartTime + ln.Item1.Length - audioTime;
                        var normalizeOffset = Math.Abs(hitOffset);
                        // An early release removes the note and logs -1 without adding any
                        // judgement.
                        if (audioTime < ln.Item1.StartTime + ln.Item1.Length - Ruleset.TotalHitWindow)
                        {
                            elements.Remove(ln);
                            HitMap.Add((audioTime, -1));
                        }
                        else
                        {
                            if (!Ruleset.ComputeJudgement(normalizeOffset, out var judgement))
                                return;
                            HitMap.Add((audioTime, Math.Clamp(hitOffset / Ruleset.TotalHitWindow, -1, 1)));
                            elements.Remove(ln);

                            Ruleset.GetScoreValue(normalizeOffset, out var subJudgement);
                            Judgements[judgement] += subJudgement;
                        }
                    }
                }
            }

            // Handle time-up notes
            void HandleClearer(double audioTime)
            {
                // resulted collects expired top notes and removable collects expired bottom notes.
                // Both are removed after the scans, so neither lane list changes mid-loop.
                List<HitObject> resulted = new();
                List<HitObject> removable = new();
                foreach (var s in gameplayTop)
                {
                    var item = s.Item1;
                    if (s.Item2 == InputSettings.None)
                    {
                        if (audioTime > item.StartTime + Ruleset.TotalHitWindow)
                        {
                            resulted.Add(item);
                        }
                    }
                    else
                    {
                        if (audioTime > item.StartTime + item.Length + Ruleset.TotalHitWindow)
                        {
                            resulted.Add(item);
                        }
                    }
                }
                foreach (var s in gameplayBottom)
                {
                    var item = s.Item1;
                    if (s.Item2 == InputSettings.None)
                    {
                        if (audioTime > item.StartTime + Ruleset.TotalHitWindow)
                        {
                            removable.Add(item);
                        }
                    }
                    else
                    {
                        if (audioTime > item.StartTime + item.Length + Ruleset.TotalHitWindow)
                        {
                            removable.Add(item);
                        }
                    }
                }
                // Each expired note counts one Miss, whether held or not, and is logged at tail
                // plus window with +1.
                resulted.ForEach(s =>
                {
                    gameplayTop.RemoveAll(y => y.Item1 == s);
                    HitMap.Add((s.StartTime + s.Length + Ruleset.TotalHitWindow, 1));
                    Judgements[Judgement.Miss] += new SubJudgement(1);
                });
                removable.ForEach(s =>
                {
                    gameplayBottom.RemoveAll(y => y.Item1 == s);
                    HitMap.Add((s.StartTime + s.Length + Ruleset.TotalHitWindow, 1));
                    Judgements[Judgement.Miss] += new SubJudgement(1);
                });
            }

            // All frames are replayed in time order, with no time limit.
            foreach (var frame in Score.Replay.Frames.OrderBy(s => s.AudioTime))
            {
                var audioTime = frame.AudioTime;
                currSet = InputConfigManager.FromIntDictToInputDict(frame.Inputs);
                HandleClearer(audioTime);
                foreach (var set in InputConfigManager.AllKeysUpper)
                {
                    HandleNote(prevSet, set, currSet, gameplayTop, audioTime);
                }
                foreach (var set in InputConfigManager.AllKeysLower)
                {
                    HandleNote(prevSet, set, currSet, gameplayBottom, audioTime);
                }
                prevSet = currSet;
            }
            
            // fix missing objs
            var maxTime = Score.Beatmap.HitObjects.Max(s => s.StartTime + s.Length) + Ruleset.TotalHitWindow + 1;
            // maxTime is one past the latest tail plus the window. A last tail at 90000 with a
            // window of 150 gives 90151, so every note still left in either lane expires as a
            // Miss.
            HandleClearer(maxTime);


            // This method does not clear Judgements or HitMap, so the score receives whatever the
            // instance already held plus this run's results.
            Score.Judgements = Judgements;
            Score.HitMap = HitMap; 
            return true;
        }


    }
}
