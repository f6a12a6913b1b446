/*
 * An integer-set attribute offering the operating levels. s_levels is read once from
 * OperatingLevels.Values, which already returns a copy, and Levels returns a further clone each
 * call so that callers can't alter the shared array.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_16_12.Annotations {
    [ExcludeFromCodeCoverage]
    [AttributeUsage(ApplyTo.ParameterOrField)]
    public sealed class OperatingLevelsAttribute : IntegerSetAttribute {
        private static readonly int[] s_levels = OperatingLevels.Values;

        public OperatingLevelsAttribute()
            : base(s_levels) {
        }

        //allows us to access the operating range within devices
        public static int[] Levels
        {
            get
            {
                return (int[])s_levels.Clone();
            }
        }

        public override int? DefaultInt
        {
            get
            {
                // 24 is one of the allowed levels and equals the initial
                // OperatingLevels.DefaultValue.
                return ((int?)24);
            }
        }
    }
}
