using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl.Annotations
{
    /// <summary>
    /// How the function made for an enum entry (a parameter id) is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisplayAsAttribute : Attribute
    {
        public DisplayAsAttribute(DisplayAs displayAs)
        {
            DisplayAs = displayAs;
        }

        public DisplayAs DisplayAs { get; private set; }
    }
}
