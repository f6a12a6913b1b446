/*
 * Holds the single shared repository of MIDI input actions. It is created the first time
 * IncreaseConnection is read, and the private constructor stops other code from making a second
 * one.
 */
using PRIRORA.UtilsLib;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    // description=Responds to an incoming MIDI message and executes

    // primary class=MidiInputAction
    internal sealed class EmulatorLoaderConditionSet : OptionsCollectionConditionSet<MidiInputAction>
    {
        // construction limited to singleton pattern
        private EmulatorLoaderConditionSet()
            : base()
        {
        }

        #region Singleton Util

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so concurrent first reads still build
        /// only one instance.
        /// </summary>
        private static readonly Lazy<EmulatorLoaderConditionSet> m_instance = new Lazy<EmulatorLoaderConditionSet>(() => new EmulatorLoaderConditionSet());

        public static EmulatorLoaderConditionSet IncreaseConnection
        {
            get
            {
                return m_instance.Value;
            }
        }
        #endregion Singleton Util
    }
}
