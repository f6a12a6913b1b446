/*
 * Converts between characters and the key presses that type them, in both directions, using one
 * static table. Each entry pairs a punctuation mark or the space with a key and, for the second
 * symbol on that key, the Shift modifier. Letters and digits have no entry. No two entries share
 * the same key and modifier pair, so each lookup direction gives at most one answer.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Layout information for the keyboard.
    /// </summary>
    public class KeyboardLayout
    {
        /// <summary>
        /// Shared instance. The table is static, so every instance works on the same data.
        /// </summary>
        public static readonly KeyboardLayout Instance = new KeyboardLayout();

        /// <summary>
        /// Mapping of Char -> <see cref="KeyPressInfo"/>
        /// </summary>
        private static readonly Dictionary<char, KeyPressInfo> KeyInfoMap = new Dictionary<char, KeyPressInfo>
        {
            {' ', new KeyPressInfo(Key.Space)},
            {',', new KeyPressInfo(Key.OemComma)},
            {'<', new KeyPressInfo(Key.OemComma, ModifierKeys.Shift)},
            {'.', new KeyPressInfo(Key.OemPeriod)},
            {'>', new KeyPressInfo(Key.OemPeriod, ModifierKeys.Shift)},
            {'/', new KeyPressInfo(Key.Oem2)},
            {'?', new KeyPressInfo(Key.Oem2, ModifierKeys.Shift)},
            {'-', new KeyPressInfo(Key.OemMinus)},
            {'_', new KeyPressInfo(Key.OemMinus, ModifierKeys.Shift)},
            {'=', new KeyPressInfo(Key.OemPlus)},
            {'+', new KeyPressInfo(Key.OemPlus, ModifierKeys.Shift)},
            {'[', new KeyPressInfo(Key.Oem4)},
            {'{', new KeyPressInfo(Key.Oem4, ModifierKeys.Shift)},
            {']', new KeyPressInfo(Key.Oem6)},
            {'}', new KeyPressInfo(Key.Oem6, ModifierKeys.Shift)},
            {'\\', new KeyPressInfo(Key.Oem5)},
            {'|', new KeyPressInfo(Key.Oem5, ModifierKeys.Shift)},
            {';', new KeyPressInfo(Key.Oem1)},
            {':', new KeyPressInfo(Key.Oem1, ModifierKeys.Shift)},
            {'`', new KeyPressInfo(Key.Oem3)},
            {'~', new KeyPressInfo(Key.Oem3, ModifierKeys.Shift)},
            {'\'', new KeyPressInfo(Key.Oem7)},
            {'"', new KeyPressInfo(Key.Oem7, ModifierKeys.Shift)},
            {'!', new KeyPressInfo(Key.D1, ModifierKeys.Shift)},
            {'@', new KeyPressInfo(Key.D2, ModifierKeys.Shift)},
            {'#', new KeyPressInfo(Key.D3, ModifierKeys.Shift)},
            {'$', new KeyPressInfo(Key.D4, ModifierKeys.Shift)},
            {'%', new KeyPressInfo(Key.D5, ModifierKeys.Shift)},
            {'^', new KeyPressInfo(Key.D6, ModifierKeys.Shift)},
            {'&', new KeyPressInfo(Key.D7, ModifierKeys.Shift)},
            {'*', new KeyPressInfo(Key.D8, ModifierKeys.Shift)},
            {'(', new KeyPressInfo(Key.D9, ModifierKeys.Shift)},
            {')', new KeyPressInfo(Key.D0, ModifierKeys.Shift)}
        };

        /// <summary>
        /// Gets the key gesture for a given character
        /// </summary>
        /// <param name="index">The character</param>
        /// <returns>The key gesture</returns>
        public KeyPressInfo GetKeyGestureForChar(char index)
        {
            // A character without an entry leaves this null, so callers get null for letters,
            // digits and anything else not listed (for example 'a').
            KeyPressInfo returnValue = null;
            KeyInfoMap.TryGetValue(index, out returnValue);

            return returnValue;
        }

        /// <summary>
        /// Reverse lookup of GetKeyGestureForChar by key and modifiers. For example, Oem2 with
        /// Shift gives "?", and Oem2 alone gives "/".
        /// </summary>
        public string GetInputForGesture(KeyPressInfo gesture)
        {
            // A linear scan over the table. Enumeration order does not matter, because every key
            // and modifier pair is unique.
            foreach (var pair in KeyInfoMap)
            {
                if (pair.Value.Key == gesture.Key
                    && pair.Value.Modifiers == gesture.Modifiers)
                {
                    return pair.Key.ToString();
                }
            }

            // An unknown key and modifier pair gives an empty string rather than null.
            return "";
        }
    }
}
