/*
 * Attaches a work cost in milliseconds to an enum field, as ParameterId members use it; each
 * instance keeps only its constructor value, never the static default.
 */
using System;

namespace PRIRORA.WelveZo.Annotations
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class WorkCostAttribute : Attribute
    {
        public static uint DefaultWorkCostMs = 15U;

        private readonly uint m_workCostInMs;

        public WorkCostAttribute(uint workCostInMs)
        {
            m_workCostInMs = workCostInMs;
        }

        public uint WorkCostInMs
        {
            get { return m_workCostInMs; }
        }
    }
}
