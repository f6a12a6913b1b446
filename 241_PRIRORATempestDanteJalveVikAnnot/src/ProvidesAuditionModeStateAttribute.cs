using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on parameter id entries whose parameter holds the audition mode state (the first entry carrying it counts).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ProvidesAuditionModeStateAttribute : Attribute
    {
    }
}
