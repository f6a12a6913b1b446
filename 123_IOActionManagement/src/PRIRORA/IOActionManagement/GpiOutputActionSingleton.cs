#region Using Directives

using System;

using PRIRORA.TalbeVik.OutputActionLib;

#endregion Using Directives

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Registry of the gpi output actions.
    /// </summary>
    internal class GpiOutputActionSingleton : OutputActionRegistry<GpiOutputAction>
    {
        #region Private Static Attributes

        /// <summary>
        /// The lazily instantiated singleton instance.
        /// </summary>
        private static readonly Lazy<GpiOutputActionSingleton> lazyValue =
            new Lazy<GpiOutputActionSingleton>(
                () => new GpiOutputActionSingleton());

        #endregion // Private Static Attributes

        #region Constructor

        /// <summary>
        /// Private so the only instance comes from Instance; the class is not sealed, so a derived
        /// type cannot be constructed either.
        /// </summary>
        private GpiOutputActionSingleton()
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The singleton instance of the GpiOutputActionSingleton class.
        /// </summary>
        public static GpiOutputActionSingleton Instance
        {
            // Lazy creates the instance once, on first access, and is thread-safe by default.
            get { return lazyValue.Value; }
        }
        #endregion Properties
    }
}
