#region Using Directives

using System;

using PRIRORA.MidiIO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Registry of the midi output actions.
    /// </summary>
    internal class OutputActionSingleton :
        OutputActionRegistry<MidiOutputAction>
    {
        #region Private Static Attributes

        /// <summary>
        /// The lazily instantiated singleton instance.
        /// </summary>
        private static readonly Lazy<OutputActionSingleton> lazyValue =
            new Lazy<OutputActionSingleton>(
                () => new OutputActionSingleton());

        #endregion // Private Static Attributes     

        #region Constructor

        /// <summary>
        /// Private so the only instance comes from Instance. This registry holds MIDI output
        /// actions, whatever the class name suggests.
        /// </summary>
        private OutputActionSingleton()
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The singleton instance of the OutputActionSingleton class.
        /// </summary>
        public static OutputActionSingleton Instance
        {
            // Lazy creates the instance once, on first access, and is thread-safe by default.
            get { return lazyValue.Value; }
        }
        #endregion Properties
    }
}
