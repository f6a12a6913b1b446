using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on parameter id entries whose parameters are read-only while the device's auto pad is engaged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ReadOnlyWhileAutoPadEngagedAttribute : Attribute
    {
    }
}
