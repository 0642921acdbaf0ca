/*
 * Kinds of ruleset, either judgement-based or custom.
 */
namespace NorlaRix.Game.Managers.Registry.Enums;

public enum RulesetType
{
    JudgementBased,
    Custom,
}
