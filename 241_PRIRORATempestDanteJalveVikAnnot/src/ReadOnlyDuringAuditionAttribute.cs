using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on parameter id entries whose parameters are read-only while the audition mode is on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ReadOnlyDuringAuditionAttribute : Attribute
    {
    }
}
