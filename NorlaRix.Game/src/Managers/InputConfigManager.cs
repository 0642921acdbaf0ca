/*
 * Persists gameplay keyboard and gamepad bindings in their own ini file and provides static
 * helpers around the set of binding slots. Slots fall into an upper and a lower group, and each
 * group has five keyboard and two gamepad entries. The combined arrays join these groups in a
 * fixed order. The helpers build a pressed-state map with every slot released, and convert such
 * maps between enum keys and integer keys.
 */
using NorlaRix.Game.Enums;
using NorlaRix.Game.Enums.Settings;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Input;
using osu.Framework.Platform;
using osuTK.Input;

namespace NorlaRix.Game.Managers;

public class InputConfigManager : IniConfigManager<InputSettings>
{
    /// <summary>
    /// Each access builds a new array, so a caller can change the result without affecting other
    /// callers.
    /// </summary>
    public static InputSettings[] UpperKeysKeyboard
    {
        get
        {
            return
            [
                InputSettings.KeyboardUpper1,
                InputSettings.KeyboardUpper2,
                InputSettings.KeyboardUpper3,
                InputSettings.KeyboardUpper4,
                InputSettings.KeyboardUpper5
            ];
        }
    }

    public static InputSettings[] UpperKeysGamepad
    {
        get
        {
            return
            [
                InputSettings.GamepadUpper1,
                InputSettings.GamepadUpper2
            ];
        }
    }

    public static InputSettings[] LowerKeysKeyboard
    {
        get
        {
            return
            [
                InputSettings.KeyboardLower1,
                InputSettings.KeyboardLower2,
                InputSettings.KeyboardLower3,
                InputSettings.KeyboardLower4,
                InputSettings.KeyboardLower5
            ];
        }
    }

    public static InputSettings[] LowerKeysGamepad
    {
        get
        {
            return
            [
                InputSettings.GamepadLower1,
                InputSettings.GamepadLower2
            ];
        }
    }
    public static InputSettings[] AllKeysUpper => [.. UpperKeysKeyboard, .. UpperKeysGamepad];
    public static InputSettings[] AllKeysLower => [.. LowerKeysKeyboard, .. LowerKeysGamepad];

    /// <summary>
    /// The order is upper keyboard, upper gamepad, lower keyboard, lower gamepad, which gives 5 + 2
    /// + 5 + 2 = 14 slots.
    /// </summary>
    public static InputSettings[] AllKeys => [.. AllKeysUpper, .. AllKeysLower];


    /// <summary>
    /// Keeps the bindings in a file of their own inside the given storage.
    /// </summary>
    protected override string Filename => "inputs.ini";

    public InputConfigManager(Storage storage)
        : base(storage)
    {
    }

    public static Dictionary<InputSettings, bool> GetEmptyInput()
    {
        // Every slot in AllKeys is added as false, so the result has one entry per slot and reads
        // as no input held.
        Dictionary<InputSettings, bool> res = [];
        AllKeys.ForEach(k => res.Add(k, false));

        return res;
    }

    protected override void InitialiseDefaults()
    {
        // Upper keys keyboard
        SetDefault(InputSettings.KeyboardUpper1, Key.D);
        SetDefault(InputSettings.KeyboardUpper2, Key.F);
        // Keyboard slots after the first two in each group start unbound as Key.Unknown.
        SetDefault(InputSettings.KeyboardUpper3, Key.Unknown);
        SetDefault(InputSettings.KeyboardUpper4, Key.Unknown);
        SetDefault(InputSettings.KeyboardUpper5, Key.Unknown);

        // Lower keys keyboard
        SetDefault(InputSettings.KeyboardLower1, Key.J);
        SetDefault(InputSettings.KeyboardLower2, Key.K);
        SetDefault(InputSettings.KeyboardLower3, Key.Unknown);
        SetDefault(InputSettings.KeyboardLower4, Key.Unknown);
        SetDefault(InputSettings.KeyboardLower5, Key.Unknown);

        // Upper keys gamepad
        SetDefault(InputSettings.GamepadUpper1, JoystickButton.Button6);
        SetDefault(InputSettings.GamepadUpper2, JoystickButton.GamePadA);

        // Lower keys gamepad
        SetDefault(InputSettings.GamepadLower1, JoystickButton.Button7);
        SetDefault(InputSettings.GamepadLower2, JoystickButton.Button3);
    }

    public static Dictionary<int, bool> FromInputDictToIntDict(Dictionary<InputSettings, bool> inputDict)
    {
        // Each enum key is cast to its underlying integer, and its pressed flag is copied as is.
        var intDict = new Dictionary<int, bool>();
        foreach (var k in inputDict.Keys)
        {
            intDict.Add((int)k, inputDict[k]);
        }
        return intDict;
    }
    public static bool IsGamepad(InputSettings input)
    {
        // Only these four gamepad slots count, so every keyboard slot returns false.
        return input == InputSettings.GamepadUpper1 || input == InputSettings.GamepadUpper2 || input == InputSettings.GamepadLower1 || input == InputSettings.GamepadLower2;
    }

    public static Dictionary<InputSettings, bool> FromIntDictToInputDict(Dictionary<int, bool> intDict)
    {
        var inputDict = new Dictionary<InputSettings, bool>();
        foreach (var k in intDict.Keys)
        {

            // The indexer is used instead of Add. An integer that is not a defined enum member is
            // still cast without error.
            inputDict[(InputSettings)k] = intDict[k];
        }
        return inputDict;
    }

    public Key GetKey(InputSettings set)
    {
        Bindable<Key>? bindable = GetBindable<Key>(set);
        // A missing bindable yields Key.Unknown, the same value that unbound keyboard slots hold.
        if (bindable is null)
            return Key.Unknown;
        return bindable.Value;
    }

}
