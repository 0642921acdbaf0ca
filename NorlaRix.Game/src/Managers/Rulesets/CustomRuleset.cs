/*
 * A judgement-based ruleset whose windows come from a CustomRulesetRegistery and whose Lambda
 * evaluates a stored expression string. ComputeSensivityTiming builds a fresh matrix without
 * Perfect, fills JudgementMatrix with normalized windows and ScoreMatrix with 1 minus each window.
 * Unlike the base class it does not refuse a second call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Enums;
using static NorlaRix.Game.Managers.Registry.Ruleset.RulesetRegistery;
using osu.Framework.Graphics;

namespace NorlaRix.Game.Managers.Rulesets
{
    class CustomRuleset : JudgementBasedRuleset
    {
        public CustomRulesetRegistery CustomRulesetRegistery { get; set; }

        private readonly OverlayManager _overlays;

        private Dictionary<Judgement, double> _judgementMatrix;
        public override Dictionary<Judgement, double> JudgementMatrix => _judgementMatrix;

        public CustomRuleset(CustomRulesetRegistery customRulesetRegistery, OverlayManager overlays)
        {
            _overlays = overlays;
            CustomRulesetRegistery = customRulesetRegistery;
        }

        public override double Lambda(double x)
        {
            // Every 'x' character is replaced by the number in invariant culture, so the decimal
            // point is always '.'; with the default '1/x' and x 0.3 this computes 1/0.3, about
            // 3.333.
            string expression = CustomRulesetRegistery.Lambda.Replace("x", x.ToString(CultureInfo.InvariantCulture));
            try
            {
                return Convert.ToDouble(new DataTable().Compute(expression, null));
            }
            catch (InvalidExpressionException e)
            {
                // An expression that fails to parse or evaluate shows a red system message and
                // falls back to 1/x for this call only; the stored string is left unchanged.
                _overlays.ShowMessage("Lambda not applicable\n" + e.Message + "\nApplying '1/x'", Colour4.Red, source: NotificationSource.System);
                return 1 / x;
            }
        }

        public override void ComputeSensivityTiming(double sens, double mapSpeed)
        {
            _judgementMatrix = new Dictionary<Judgement, double>()
            {
                [Judgement.Flawless] = 0,
                [Judgement.Great] = CustomRulesetRegistery.GreatRatio,
                [Judgement.Fair] = CustomRulesetRegistery.FairRatio,
                [Judgement.Poor] = CustomRulesetRegistery.PoorRatio,
                [Judgement.Miss] = 1
            };

            mapSpeed = 1 / mapSpeed;
            sens = Math.Clamp(sens, 0, 10);

            // With the clamp to 0..10 and the registry's default window 200 and step 3, the total
            // window ranges from 200 down to 170, e.g. sens 5 gives 185.
            TotalHitWindow = (CustomRulesetRegistery.BaseHitWindow - sens * CustomRulesetRegistery.Step);
            BaseHitWindow = CustomRulesetRegistery.BaseHitWindow;

            foreach (var (judgement, value) in _judgementMatrix)
            {
                double judgementWindow;
                double scoreValue;
                if (judgement == Judgement.Flawless)
                {
                    judgementWindow = CustomRulesetRegistery.FlawlessClamp / TotalHitWindow;
                    scoreValue = 1;
                }
                else
                {
                    // With '1/x' the factor value * Lambda(value) is 1, so at sens 0 each window
                    // equals its ratio (Great 0.3, score 0.7) and Miss is always 1; at sens 5,
                    // total 185, Great is (60 - 15) / 185, about 0.243.
                    judgementWindow = (BaseHitWindow * value - (sens * CustomRulesetRegistery.Step)) * value * Lambda(value) / TotalHitWindow;
                    scoreValue = 1 - judgementWindow;

                }

                _judgementMatrix[judgement] = judgementWindow;
                ScoreMatrix[judgement] = scoreValue;
            }

            Sensivity = sens;
            MapSpeed = mapSpeed;
        }


    }
}
