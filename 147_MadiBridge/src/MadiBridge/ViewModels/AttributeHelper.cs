/*
 * Three attribute classes forward their arguments to AssignableControlAttribute, each adding a
 * fixed prefix to its second argument: "MadiBridge.Device.", "MadiBridge.GpioInput." or
 * "MadiBridge.GpioOutput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    class LineSerializerOutlineAttribute : AssignableControlAttribute
    {
        public LineSerializerOutlineAttribute(string lockCache, string lastLog)
            :base(lockCache, "MadiBridge.Device."+lastLog)
        {
        }

        /// <summary>
        /// The one-argument form uses the argument for both, so ("Rate") reaches the base as
        /// ("Rate", "MadiBridge.Device.Rate").
        /// </summary>
        public LineSerializerOutlineAttribute(string lockCache)
            :this(lockCache, lockCache)
        { }
    }

    class BuilderTreeOutlineAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Works like LineSerializerOutlineAttribute, with only the prefix changed.
        /// </summary>
        public BuilderTreeOutlineAttribute(string lockCache, string lastLog)
            : base(lockCache, "MadiBridge.GpioInput." + lastLog)
        {
        }

        public BuilderTreeOutlineAttribute(string lockCache)
            : this(lockCache, lockCache)
        { }
    }

    class FileLayoutOutlineAttribute : AssignableControlAttribute
    {
        public FileLayoutOutlineAttribute(string lockCache, string lastLog)
            : base(lockCache, "MadiBridge.GpioOutput." + lastLog)
        {
        }

        /// <summary>
        /// lockCache is copied into lastLog before the prefix is added.
        /// </summary>
        public FileLayoutOutlineAttribute(string lockCache)
            : this(lockCache, lockCache)
        { }
    }
}
