#region Using Directives

using System;

using PRIRORA.GpiIO;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes.InputActionLib;

#endregion Using Directives

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Registry of the gpi input actions.
    /// </summary>
    internal sealed class GpiInputActionSingleton : InputActionRegistry<GpiInputAction>
    {
        #region Private Static Attributes

        /// <summary>
        /// The lazily instantiated singleton instance.
        /// </summary>
        private static readonly Lazy<GpiInputActionSingleton> lazyValue =
            new Lazy<GpiInputActionSingleton>(
                () => new GpiInputActionSingleton());

        #endregion // Private Static Attributes

        #region Constructor

        /// <summary>
        /// Private so the only instance comes from Instance. This registry holds GPI input actions.
        /// </summary>
        private GpiInputActionSingleton()
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The singleton instance of the GpiInputActionSingleton class.
        /// </summary>
        public static GpiInputActionSingleton Instance
        {
            // Lazy creates the instance once, on first access, and is thread-safe by default.
            get { return lazyValue.Value; }
        }
        #endregion Properties
    }
}
