/*
 * Stores the chosen ruleset type and, in a nested folder, the tuning values a custom ruleset
 * reads: grade ratios, base window, sensitivity step, Flawless clamp and the Lambda expression.
 */
using NorlaRix.Game.Managers.Registry.Enums;

namespace NorlaRix.Game.Managers.Registry.Ruleset
{
    public class RulesetRegistery : IRegistryFolder
    {
        public RulesetType Ruleset { get; set; }
        public CustomRulesetRegistery CRulesetRegistery { get; set; } = new();

        public class CustomRulesetRegistery : IRegistryFolder
        {
            public double FlawlessClamp { get; set; } = 1000d / 60;
            public double GreatRatio { get; set; } = 0.3;
            public double FairRatio { get; set; } = 0.55;
            public double PoorRatio { get; set; } = 0.8;
            public double BaseHitWindow { get; set; } = 200;
            public int Step { get; set; } = 3;
            /// <summary>
            /// An expression in x that CustomRuleset evaluates with DataTable.Compute.
            /// </summary>
            public string Lambda { get; set; } = "1/x";

        }
    }
}
