using System;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Indicates that a parameter is a path to a file or a folder within a web project.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute { }
}
