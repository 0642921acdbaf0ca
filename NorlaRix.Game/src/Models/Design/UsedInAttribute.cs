using System;

namespace NorlaRix.Game.Models.Design;

/// <summary>
/// Marks a member that a module calls by name (a design script calls require, log, …), so that it
/// is kept and its name left as the module expects even when no C# code refers to it.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public class UsedInAttribute : Attribute
{
    public Modules Module { get; }

    /// <summary>
    /// Whether C# code of the game calls the member too.
    /// </summary>
    public bool ReferencedInCode { get; }

    public UsedInAttribute(Modules module, bool referencedInCode)
    {
        Module = module;
        ReferencedInCode = referencedInCode;
    }
}
