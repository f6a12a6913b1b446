using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Control
{
    /// <summary>
    ///     Simple descirbe object that compounds all pertinent data for a particular device driver
    /// </summary>
    internal sealed class ParameterDriveInfo
    {
        private ParameterFactory factory;
        private object[] behaviours;

        /// <summary>
        /// A shared empty instance whose Factory and Behaviours are both null. Its setters are
        /// public, so changing it affects every user.
        /// </summary>
        public static readonly ParameterDriveInfo Null = new ParameterDriveInfo();

        public ParameterFactory Factory
        {
            get => factory;
            set => factory = value;
        }

        /// <summary>
        /// The <c>behaviours</c> of this instance
        /// </summary>
        public object[] Behaviours
        {
            get => behaviours;
            set => behaviours = value;
        }
    }
}
