using System;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Limits an integer parameter to a fixed set of values; a device's own attributes derive from
    /// it, pass their values and name the default.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public abstract class IntegerSetAttribute : Attribute
    {
        private readonly int[] m_ints;

        protected IntegerSetAttribute(params int[] ints)
        {
            m_ints = (int[]) ints.Clone();
        }

        /// <summary>
        /// The allowed values, in the order given; a copy each time, so the set cannot be changed.
        /// </summary>
        public int[] Ints
        {
            get { return (int[]) m_ints.Clone(); }
        }

        /// <summary>
        /// The value a parameter starts at, or null when the set names none.
        /// </summary>
        public virtual int? DefaultInt
        {
            get { return null; }
        }
    }
}
