#region Using Directives

using System;

using PRIRORA.TalbeVik.InputActionLib;

#endregion Using Directives

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Registry of the midi input actions.
    /// </summary>
    internal sealed class MidiInputActionSingleton : InputActionRegistry<MidiInputAction>
    {
        #region Private Static Attributes

        /// <summary>
        /// The lazily instantiated singleton instance.
        /// </summary>
        private static readonly Lazy<MidiInputActionSingleton> lazyValue =
            new Lazy<MidiInputActionSingleton>(
                () => new MidiInputActionSingleton());

        #endregion // Private Static Attributes

        #region Constructor

        /// <summary>
        /// Private so the only instance comes from Instance.
        /// </summary>
        private MidiInputActionSingleton()
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The singleton instance of the MidiInputActionSingleton class.
        /// </summary>
        public static MidiInputActionSingleton Instance
        {
            // Lazy creates the instance once, on first access, and is thread-safe by default.
            get { return lazyValue.Value; }
        }
        #endregion Properties
    }
}
