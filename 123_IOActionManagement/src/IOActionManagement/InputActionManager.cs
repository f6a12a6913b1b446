/*
 * Declares an abstract base for output-action monitors over SelectionSetDriveConverter, and a MIDI
 * output monitor whose private constructor leaves its lazily created Instance as the only way to
 * reach it.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
	internal abstract class OutputActionMonitorBase<TAction> : SelectionSetDriveConverter<TAction> where
		TAction : OutputAction
	{
		protected OutputActionMonitorBase() : base()
		{
		}
	}

	/// <summary>
	/// Singleton class for handling MIDI out.
	/// </summary>
	internal class MidiOutputActionMonitor : OutputActionMonitorBase<MidiOutputAction>
	{
		private MidiOutputActionMonitor() : base()
		{
		}
        /// <summary>
        /// Lazy with the default mode runs the factory once, on the first read of Instance, even
        /// under concurrent reads.
        /// </summary>
        private static readonly Lazy<MidiOutputActionMonitor> DefaultInstance = new Lazy<MidiOutputActionMonitor>(() => new MidiOutputActionMonitor());
        public static MidiOutputActionMonitor Instance
        {
            get
            {
                return MidiOutputActionMonitor.DefaultInstance.Value;
            }
        }
	}
}
