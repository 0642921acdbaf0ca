/*
 * A list that grows on demand: reading or writing past the end first fills the gap with values
 * from the factory, so callers can index sparse positions directly.
 */
namespace NorlaRix.Performance.Difficulty.Skills;

using System;
using System.Collections.Generic;
using System.Linq;

internal class DefaultList<T> : List<T>
{
    private readonly Func<T> _defaultFactory;

    public DefaultList(Func<T> defaultFactory)
    {
        _defaultFactory = defaultFactory;
    }

    public DefaultList(IEnumerable<T> values, Func<T> defaultFactory) : base(values)
    {
        _defaultFactory = defaultFactory;
    }

    /// <summary>
    /// This hides List's indexer, so the growth only happens through a DefaultList reference, and
    /// the setter inserts rather than overwrites.
    /// </summary>
    public new T this[int index]
    {
        get
        {
            try
            {
                return this.ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                InsertDefaultAt(index);
                return this[index];
            }
        }
        set => Insert(index, value);
    }

    private void InsertDefaultAt(int index)
    {
        Insert(index, _defaultFactory());
    }

    /// <summary>
    /// With Count 2 and index 5, defaults fill positions 2 to 4 before the item goes in at 5.
    /// </summary>
    public new void Insert(int index, T item)
    {
        try
        {
            _ = this.ElementAt(index - 1);
        }
        catch (ArgumentOutOfRangeException)
        {
            for (int i = Count; i < index; i++)
                InsertDefaultAt(i);
        }

        base.Insert(index, item);
    }
}
