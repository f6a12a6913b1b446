/*
 * Defines loudness meter presets numbered implicitly from 0, each with a Description string giving
 * its label.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum LoudnessMeterMode
    {
        /// <summary>
        /// Members come in groups of four per standard (Relative +9, Relative +18, Absolute +9,
        /// Absolute +18), so EBU takes 0–3, ATSC 4–7 and ARIB 8–11.
        /// </summary>
        [Description("EBU LU +9")]
        EbuPlus9Relative,
        [Description("EBU LU +18")]
        EbuPlus18Relative,
        [Description("EBU LUFS +9")]
        EbuPlus9Absolute,
        [Description("EBU LUFS +18")]
        EbuPlus18Absolute,
        [Description("ATSC A/85 LK +9")]
        AtscPlus9Relative,
        [Description("ATSC A/85 LK +18")]
        AtscPlus18Relative,
        [Description("ATSC A/85 LKFS +9")]
        AtscPlus9Absolute,
        [Description("ATSC A/85 LKFS +18")]
        AtscPlus18Absolute,
        [Description("ARIB TR-B32 LK +9")]
        AribPlus9Relative,
        [Description("ARIB TR-B32 LK +18")]
        AribPlus18Relative,
        [Description("ARIB TR-B32 LKFS +9")]
        AribPlus9Absolute,
        [Description("ARIB TR-B32 LKFS +18")]
        AribPlus18Absolute,

        /// <summary>
        /// User follows the twelve presets with value 12.
        /// </summary>
        [Description("User")]
        User
    }
}
