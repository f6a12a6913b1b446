using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on compensating trim parameter id entries: it gives the null
    /// offset (in dB) that the trim is measured from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class GainCompensationNullOffsetAttribute : Attribute, ISpecifiesGainCompensationNullOffset
    {
        public GainCompensationNullOffsetAttribute(float defaultNullOffset)
        {
            DefaultNullOffset = defaultNullOffset;
        }

        public float DefaultNullOffset { get; }
    }
}
