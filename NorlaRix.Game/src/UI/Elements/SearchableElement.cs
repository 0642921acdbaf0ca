/*
 * Pairs a string key with a value of any type.
 */
namespace NorlaRix.Game.UI.Elements;

public class SearchableElement<T>
{
    public string Key;
    public T     Value;

    public SearchableElement(string key, T value)
    {
        Key   = key;
        Value = value;
    }
}
