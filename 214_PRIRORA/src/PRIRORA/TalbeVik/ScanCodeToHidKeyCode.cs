/*
 * Translates keys between HID keyboard usage codes and two scan-code sets, one for PC keyboards
 * and one for Mac keyboards, in both directions. A static constructor fills two forward tables
 * keyed by scan code. It then builds two reverse tables by inverting them, so each scan-code and
 * HID-code pair is stored twice. The four public methods are plain lookups into those tables. Each
 * reports success through a bool and puts the translated code in an out parameter. Nothing writes
 * to the tables after the constructor, so every later call only reads them.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.TalbeVik
{
    public static class ScanCodeToHidKeyCode
    {
        /// <summary>
        /// Reverse of the PC table, mapping HID code to PC scan code. It is filled by inverting
        /// syncObjectLength in the static constructor and is read only by
        /// GetPcScanCodeFromHidKeyCode.
        /// </summary>
        private static readonly Dictionary<HidKeyboardKeyCode, int> nameToken;

        /// <summary>
        /// Reverse of the Mac table, mapping HID code to Mac scan code. It is built from
        /// activeKeywords and is read only by GetMacScanCodeFromHidKeyCode.
        /// </summary>
        private static readonly Dictionary<HidKeyboardKeyCode, int> reasonCount;

        /// <summary>
        /// Maps PC scan code to HID code and is the source for nameToken, so an entry added here
        /// also makes the reverse lookup work without further changes.
        /// </summary>
        private static readonly Dictionary<int, HidKeyboardKeyCode> syncObjectLength;

        /// <summary>
        /// Maps Mac scan code to HID code and is the source for reasonCount, so entries added here
        /// are inverted automatically.
        /// </summary>
        private static readonly Dictionary<int, HidKeyboardKeyCode> activeKeywords;

        /// <summary>
        /// Runs once, before the first use of the class. The forward tables must be filled before
        /// the two loops that invert them, because each loop enumerates a forward table. Any
        /// exception thrown here leaves the whole class unusable, and every later access throws
        /// TypeInitializationException. That includes a duplicate key or value in either table.
        /// </summary>
        static ScanCodeToHidKeyCode()
        {
            // The collection initializer calls Add for each entry, so a repeated scan code throws.
            // Codes with the 0x80 bit set sit beside a related code without it: RightControl 0x9d
            // is LeftControl 0x1d plus 0x80, and KeypadEnter 0x9c is ReturnOrEnter 0x1c plus 0x80.
            // Each HID code may appear only once here, because the inversion below adds every
            // value as a key.
            syncObjectLength = new Dictionary<int, HidKeyboardKeyCode>()
            {
                { 0x1e, HidKeyboardKeyCode.A },
                { 0x30, HidKeyboardKeyCode.B },
                { 0x2e, HidKeyboardKeyCode.C },
                { 0x20, HidKeyboardKeyCode.D },
                { 0x12, HidKeyboardKeyCode.E },
                { 0x21, HidKeyboardKeyCode.F },
                { 0x22, HidKeyboardKeyCode.G },
                { 0x23, HidKeyboardKeyCode.H },
                { 0x17, HidKeyboardKeyCode.I },
                { 0x24, HidKeyboardKeyCode.J },
                { 0x25, HidKeyboardKeyCode.K },
                { 0x26, HidKeyboardKeyCode.L },
                { 0x32, HidKeyboardKeyCode.M },
                { 0x31, HidKeyboardKeyCode.N },
                { 0x18, HidKeyboardKeyCode.O },
                { 0x19, HidKeyboardKeyCode.P },
                { 0x10, HidKeyboardKeyCode.Q },
                { 0x13, HidKeyboardKeyCode.R },
                { 0x1f, HidKeyboardKeyCode.S },
                { 0x14, HidKeyboardKeyCode.T },
                { 0x16, HidKeyboardKeyCode.U },
                { 0x2f, HidKeyboardKeyCode.V },
                { 0x11, HidKeyboardKeyCode.W },
                { 0x2d, HidKeyboardKeyCode.X },
                { 0x15, HidKeyboardKeyCode.Y },
                { 0x2c, HidKeyboardKeyCode.Z },
                { 0x0b, HidKeyboardKeyCode.Zero },
                { 0x02, HidKeyboardKeyCode.One },
                { 0x03, HidKeyboardKeyCode.Two },
                { 0x04, HidKeyboardKeyCode.Three },
                { 0x05, HidKeyboardKeyCode.Four },
                { 0x06, HidKeyboardKeyCode.Five },
                { 0x07, HidKeyboardKeyCode.Six },
                { 0x08, HidKeyboardKeyCode.Seven },
                { 0x09, HidKeyboardKeyCode.Eight },
                { 0x0a, HidKeyboardKeyCode.Nine },
                { 0x29, HidKeyboardKeyCode.GraveAccent },
                { 0x0c, HidKeyboardKeyCode.Dash },
                { 0x0d, HidKeyboardKeyCode.Equal },
                { 0x2b, HidKeyboardKeyCode.Backslash },
                { 0x0e, HidKeyboardKeyCode.DeleteOrBackspace },
                { 0x39, HidKeyboardKeyCode.Spacebar },
                { 0x0f, HidKeyboardKeyCode.Tab },
                { 0x3a, HidKeyboardKeyCode.CapsLock },
                { 0x2a, HidKeyboardKeyCode.LeftShift },
                { 0x1d, HidKeyboardKeyCode.LeftControl },
                { 0x38, HidKeyboardKeyCode.LeftAlt },
                { 0x36, HidKeyboardKeyCode.RightShift },
                { 0x9d, HidKeyboardKeyCode.RightControl },
                { 0xb8, HidKeyboardKeyCode.RightAlt },
                { 0x1c, HidKeyboardKeyCode.ReturnOrEnter },
                { 0x01, HidKeyboardKeyCode.Escape },
                { 0x3b, HidKeyboardKeyCode.F1 },
                { 0x3c, HidKeyboardKeyCode.F2 },
                { 0x3d, HidKeyboardKeyCode.F3 },
                { 0x3e, HidKeyboardKeyCode.F4 },
                { 0x3f, HidKeyboardKeyCode.F5 },
                { 0x40, HidKeyboardKeyCode.F6 },
                { 0x41, HidKeyboardKeyCode.F7 },
                { 0x42, HidKeyboardKeyCode.F8 },
                { 0x43, HidKeyboardKeyCode.F9 },
                { 0x44, HidKeyboardKeyCode.F10 },
                { 0x57, HidKeyboardKeyCode.F11 },
                { 0x58, HidKeyboardKeyCode.F12 },
                { 0x46, HidKeyboardKeyCode.ScrollLock },
                { 0x1a, HidKeyboardKeyCode.OpenBracket },
                { 0xd2, HidKeyboardKeyCode.Insert },
                { 0xc7, HidKeyboardKeyCode.Home },
                { 0xc9, HidKeyboardKeyCode.PageUp },
                { 0xd3, HidKeyboardKeyCode.DeleteForward },
                { 0xcf, HidKeyboardKeyCode.End },
                { 0xd1, HidKeyboardKeyCode.PageDown },
                { 0xc8, HidKeyboardKeyCode.UpArrow },
                { 0xcb, HidKeyboardKeyCode.LeftArrow },
                { 0xd0, HidKeyboardKeyCode.DownArrow },
                { 0xcd, HidKeyboardKeyCode.RightArrow },
                { 0x45, HidKeyboardKeyCode.KeypadNumLock },
                { 0xb5, HidKeyboardKeyCode.KeypadForwardSlash },
                { 0x37, HidKeyboardKeyCode.KeypadAsterisk },
                { 0x4a, HidKeyboardKeyCode.KeypadDash },
                { 0x4e, HidKeyboardKeyCode.KeypadPlus },
                { 0x9c, HidKeyboardKeyCode.KeypadEnter },
                { 0x53, HidKeyboardKeyCode.KeypadPeriod },
                { 0x52, HidKeyboardKeyCode.Keypad0 },
                { 0x4f, HidKeyboardKeyCode.Keypad1 },
                { 0x50, HidKeyboardKeyCode.Keypad2 },
                { 0x51, HidKeyboardKeyCode.Keypad3 },
                { 0x4b, HidKeyboardKeyCode.Keypad4 },
                { 0x4c, HidKeyboardKeyCode.Keypad5 },
                { 0x4d, HidKeyboardKeyCode.Keypad6 },
                { 0x47, HidKeyboardKeyCode.Keypad7 },
                { 0x48, HidKeyboardKeyCode.Keypad8 },
                { 0x49, HidKeyboardKeyCode.Keypad9 },
                { 0x1b, HidKeyboardKeyCode.CloseBracket },
                { 0x27, HidKeyboardKeyCode.Semicolon },
                { 0x28, HidKeyboardKeyCode.Quote },
                { 0x33, HidKeyboardKeyCode.Comma },
                { 0x34, HidKeyboardKeyCode.Period },
                { 0x35, HidKeyboardKeyCode.ForwardSlash }
            };
            // Keys are not contiguous, with 0x34, 0x36 and 0x37 among the absent codes, and the
            // last three entries break numeric order. Order has no effect on a dictionary, and an
            // unmapped code simply fails the lookup. Some HID codes here have no PC entry, such as
            // F13 to F20, VolumeUp and Help. Chaining GetHidKeyCodeFromMacScanCode into
            // GetPcScanCodeFromHidKeyCode therefore returns false for them. Keys and values must
            // both be unique, as in the PC table.
            activeKeywords = new Dictionary<int, HidKeyboardKeyCode>()
            {
                { 0x00, HidKeyboardKeyCode.A },
                { 0x01, HidKeyboardKeyCode.S },
                { 0x02, HidKeyboardKeyCode.D },
                { 0x03, HidKeyboardKeyCode.F },
                { 0x04, HidKeyboardKeyCode.H },
                { 0x05, HidKeyboardKeyCode.G },
                { 0x06, HidKeyboardKeyCode.Z },
                { 0x07, HidKeyboardKeyCode.X },
                { 0x08, HidKeyboardKeyCode.C },
                { 0x09, HidKeyboardKeyCode.V },
                { 0x0a, HidKeyboardKeyCode.GraveAccent },
                { 0x0b, HidKeyboardKeyCode.B },
                { 0x0c, HidKeyboardKeyCode.Q },
                { 0x0d, HidKeyboardKeyCode.W },
                { 0x0e, HidKeyboardKeyCode.E },
                { 0x0f, HidKeyboardKeyCode.R },
                { 0x10, HidKeyboardKeyCode.Y },
                { 0x11, HidKeyboardKeyCode.T },
                { 0x12, HidKeyboardKeyCode.One },
                { 0x13, HidKeyboardKeyCode.Two },
                { 0x14, HidKeyboardKeyCode.Three },
                { 0x15, HidKeyboardKeyCode.Four },
                { 0x16, HidKeyboardKeyCode.Six },
                { 0x17, HidKeyboardKeyCode.Five },
                { 0x18, HidKeyboardKeyCode.Equal },
                { 0x19, HidKeyboardKeyCode.Nine },
                { 0x1a, HidKeyboardKeyCode.Seven },
                { 0x1b, HidKeyboardKeyCode.Dash },
                { 0x1c, HidKeyboardKeyCode.Eight },
                { 0x1d, HidKeyboardKeyCode.Zero },
                { 0x1e, HidKeyboardKeyCode.CloseBracket },
                { 0x1f, HidKeyboardKeyCode.O },
                { 0x20, HidKeyboardKeyCode.U },
                { 0x21, HidKeyboardKeyCode.OpenBracket },
                { 0x22, HidKeyboardKeyCode.I },
                { 0x23, HidKeyboardKeyCode.P },
                { 0x24, HidKeyboardKeyCode.ReturnOrEnter },
                { 0x25, HidKeyboardKeyCode.L },
                { 0x26, HidKeyboardKeyCode.J },
                { 0x27, HidKeyboardKeyCode.Quote },
                { 0x28, HidKeyboardKeyCode.K },
                { 0x29, HidKeyboardKeyCode.Semicolon },
                { 0x2a, HidKeyboardKeyCode.Backslash },
                { 0x2b, HidKeyboardKeyCode.Comma },
                { 0x2c, HidKeyboardKeyCode.ForwardSlash },
                { 0x2d, HidKeyboardKeyCode.N },
                { 0x2e, HidKeyboardKeyCode.M },
                { 0x2f, HidKeyboardKeyCode.Period },
                { 0x30, HidKeyboardKeyCode.Tab },
                { 0x31, HidKeyboardKeyCode.Spacebar },
                { 0x32, HidKeyboardKeyCode.NonUsBackslash },
                { 0x33, HidKeyboardKeyCode.DeleteOrBackspace },
                { 0x35, HidKeyboardKeyCode.Escape },
                { 0x38, HidKeyboardKeyCode.LeftShift },
                { 0x39, HidKeyboardKeyCode.CapsLock },
                { 0x3a, HidKeyboardKeyCode.LeftAlt },
                { 0x3b, HidKeyboardKeyCode.LeftControl },
                { 0x3c, HidKeyboardKeyCode.RightShift },
                { 0x3d, HidKeyboardKeyCode.RightAlt },
                { 0x3e, HidKeyboardKeyCode.RightControl },
                { 0x40, HidKeyboardKeyCode.F17 },
                { 0x41, HidKeyboardKeyCode.KeypadPeriod },
                { 0x43, HidKeyboardKeyCode.KeypadAsterisk },
                { 0x45, HidKeyboardKeyCode.KeypadPlus },
                { 0x47, HidKeyboardKeyCode.KeypadNumLock },
                { 0x48, HidKeyboardKeyCode.VolumeUp },
                { 0x49, HidKeyboardKeyCode.VolumeDown },
                { 0x4a, HidKeyboardKeyCode.Mute },
                { 0x4b, HidKeyboardKeyCode.KeypadForwardSlash },
                { 0x4c, HidKeyboardKeyCode.KeypadEnter },
                { 0x4e, HidKeyboardKeyCode.KeypadDash },
                { 0x4f, HidKeyboardKeyCode.F18 },
                { 0x50, HidKeyboardKeyCode.F19 },
                { 0x51, HidKeyboardKeyCode.KeypadEqual },
                { 0x52, HidKeyboardKeyCode.Keypad0 },
                { 0x53, HidKeyboardKeyCode.Keypad1 },
                { 0x54, HidKeyboardKeyCode.Keypad2 },
                { 0x55, HidKeyboardKeyCode.Keypad3 },
                { 0x56, HidKeyboardKeyCode.Keypad4 },
                { 0x57, HidKeyboardKeyCode.Keypad5 },
                { 0x58, HidKeyboardKeyCode.Keypad6 },
                { 0x59, HidKeyboardKeyCode.Keypad7 },
                { 0x5a, HidKeyboardKeyCode.F20 },
                { 0x5b, HidKeyboardKeyCode.Keypad8 },
                { 0x60, HidKeyboardKeyCode.F5 },
                { 0x61, HidKeyboardKeyCode.F6 },
                { 0x62, HidKeyboardKeyCode.F7 },
                { 0x63, HidKeyboardKeyCode.F3 },
                { 0x64, HidKeyboardKeyCode.F8 },
                { 0x65, HidKeyboardKeyCode.F9 },
                { 0x67, HidKeyboardKeyCode.F11 },
                { 0x69, HidKeyboardKeyCode.F13 },
                { 0x6a, HidKeyboardKeyCode.F16 },
                { 0x6b, HidKeyboardKeyCode.F14 },
                { 0x6d, HidKeyboardKeyCode.F10 },
                { 0x6f, HidKeyboardKeyCode.F12 },
                { 0x71, HidKeyboardKeyCode.F15 },
                { 0x72, HidKeyboardKeyCode.Help },
                { 0x73, HidKeyboardKeyCode.Home },
                { 0x74, HidKeyboardKeyCode.PageUp },
                { 0x75, HidKeyboardKeyCode.DeleteForward },
                { 0x76, HidKeyboardKeyCode.F4 },
                { 0x77, HidKeyboardKeyCode.End },
                { 0x78, HidKeyboardKeyCode.F2 },
                { 0x79, HidKeyboardKeyCode.PageDown },
                { 0x7a, HidKeyboardKeyCode.F1 },
                { 0x7b, HidKeyboardKeyCode.LeftArrow },
                { 0x7c, HidKeyboardKeyCode.RightArrow },
                { 0x7d, HidKeyboardKeyCode.DownArrow },
                { 0x7e, HidKeyboardKeyCode.UpArrow },
                { 0x5d, HidKeyboardKeyCode.International3 },
                { 0x5f, HidKeyboardKeyCode.Keypad_Comma },
                { 0x5c, HidKeyboardKeyCode.Keypad9 }
            };
            nameToken = new Dictionary<HidKeyboardKeyCode, int>();
            // Inverts the PC table. Dictionary.Add throws ArgumentException if two scan codes map
            // to the same HID code, instead of silently keeping one of them.
            foreach (KeyValuePair<int, HidKeyboardKeyCode> pair in syncObjectLength)
            {
                nameToken.Add(pair.Value, pair.Key);
            }
            reasonCount = new Dictionary<HidKeyboardKeyCode, int>();
            // Inverts the Mac table in the same way, with the same failure on a repeated HID
            // value.
            foreach (KeyValuePair<int, HidKeyboardKeyCode> keyValuePair in activeKeywords)
            {
                reasonCount.Add(keyValuePair.Value, keyValuePair.Key);
            }
        }
        /// <summary>
        /// Returns false for any HID code without a PC entry. On that miss TryGetValue sets
        /// pcScanCode to 0, which is not a code in the PC table, so callers must test the bool
        /// rather than the out value.
        /// </summary>
        public static bool GetPcScanCodeFromHidKeyCode(HidKeyboardKeyCode hidKeyboardKeyCode, out int pcScanCode)
        {
            return ScanCodeToHidKeyCode.nameToken.TryGetValue(hidKeyboardKeyCode, out pcScanCode);
        }
        /// <summary>
        /// On a miss TryGetValue leaves macScanCode at 0, yet 0x00 is the Mac code for A in this
        /// table. The out value alone therefore cannot tell a miss from A; only the returned bool
        /// can. For example, Insert has no Mac entry and gives false with 0, while A gives true
        /// with 0.
        /// </summary>
        public static bool GetMacScanCodeFromHidKeyCode(HidKeyboardKeyCode hidKeyboardKeyCode, out int macScanCode)
        {
            return ScanCodeToHidKeyCode.reasonCount.TryGetValue(hidKeyboardKeyCode, out macScanCode);
        }
        /// <summary>
        /// Looks up a PC scan code directly. Any int outside the table returns false, including
        /// negatives and values above 0xff.
        /// </summary>
        public static bool GetHidKeyCodeFromPcScanCode(int pcScanCode, out HidKeyboardKeyCode hidKeyboardKeyCode)
        {
            if (ScanCodeToHidKeyCode.syncObjectLength.TryGetValue(pcScanCode, out hidKeyboardKeyCode))
            {
                return true;
            }
            // Sets None explicitly instead of keeping the default value that TryGetValue writes on
            // a miss. A failed lookup then always yields None, whatever numeric value None has in
            // the enum.
            hidKeyboardKeyCode = HidKeyboardKeyCode.None;
            return false;
        }
        /// <summary>
        /// Mac counterpart of GetHidKeyCodeFromPcScanCode. For example, 0x7e gives UpArrow and
        /// true, while 0x34 is not in the table and gives None and false.
        /// </summary>
        public static bool GetHidKeyCodeFromMacScanCode(int macScanCode, out HidKeyboardKeyCode hidKeyboardKeyCode)
        {
            if (ScanCodeToHidKeyCode.activeKeywords.TryGetValue(macScanCode, out hidKeyboardKeyCode))
            {
                return true;
            }
            // Same explicit None on a miss as the PC method, so both reverse lookups fail the same
            // way.
            hidKeyboardKeyCode = HidKeyboardKeyCode.None;
            return false;
        }
    }
}
