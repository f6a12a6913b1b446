using System;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// MidiInputAction host
	/// </summary>
	sealed class QueueInvoker : InputActionHost
	{
		#region Fields
		MidiSignalDest _midiSignalDest;
	    #endregion

	    #region Construction and Destruction
		/// <summary>
		/// Parameterized Constructor
		/// </summary>
		/// <param name="instanceId">This host's instance ID</param>
		/// <param name="fireHandler">The action fire handler</param>
		public QueueInvoker(int instanceId, InputAction.FireHandler fireHandler)
				: base(fireHandler)
		{
			// Adds one to instanceId before handing it on, so instance 0 becomes 1.
			MidiSignalDest = new MidiSignalDest(instanceId + 1);
			// Unsubscribed in Dispose before the destination is disposed.
			MidiSignalDest.DetectedMessage += OnDetectedMessage;
		}
		#endregion

	    #region Event Handling
		/// <summary>
		/// Handle incoming MIDI Data
		/// </summary>
		/// <param name="sender">the sender</param>
		/// <param name="data">The MIDI Message</param>
		private void OnDetectedMessage(object sender, MidiInputEventArgs data)
		{
			ProcessActivity(data);
		}
		#endregion

	    #region Public Interface
		/// <summary>
		/// Boolean flag of whether or not direct routing is supported
		/// </summary>
		public override bool IsRoutable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Tells whether this host processes the specified settings
		/// </summary>
		/// <param name="actionSettings">Settings to check</param>
		/// <returns>True if this host knows how to use the provided data</returns>
		public override bool ProcessesSettings(InputActionEventArgs actionSettings)
		{
			return (actionSettings is MidiInputActionEventArgs);
		}
		#endregion

		#region Interface
	    #region MidiSignalDest Property
	    MidiSignalDest MidiSignalDest
	    {
	      get { return _midiSignalDest; }
	      set { _midiSignalDest = value; }
	    }
	    #endregion
	    #endregion

		#region Inbound Signal Handling
		/// <summary>
		/// An object that represents the destination for routing individual input events
		/// </summary>
		/// <returns>The trigger object for sending an element to this action's destination bind</returns>
		internal override ITriggerSignalDest ListBookmark
		{
			get
			{
				return MidiSignalDest;
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
	    /// Dispose of this object's resources.
	    /// </summary>
	    /// <param name="disposing">Called by Dispose - but not by the GC</param>
	    protected override void Dispose(bool disposing)
		{
			try
			{
				// Only explicit disposal releases the MIDI destination.
				if (!disposing)
					return;

				MidiSignalDest proc = MidiSignalDest;
				if( proc == null )
					return;

				// Unsubscribing first stops messages reaching ProcessActivity during shutdown.
				proc.DetectedMessage -= OnDetectedMessage;
				proc.Dispose();
				// Cleared so repeated Dispose returns early and ListBookmark yields null.
				MidiSignalDest = null;
			}
			finally
			{
				// The base class is always disposed, even on early return.
				base.Dispose(disposing);
			}
		}
		#endregion
	}

	/// <summary>
	/// Registry of Midi input actions
	/// </summary>
	sealed class LineStack : TeltanexConverter<MidiInputAction>
	{
		private LineStack()
		{ }
		static readonly Lazy<LineStack> _lazy = new Lazy<LineStack>(CreateInstance);
		public static LineStack DetachContext => _lazy.Value;

		private static LineStack CreateInstance()
		{
			return new LineStack();
		}
	}

	/// <summary>
	/// MidiOutputAction host
	/// </summary>
	sealed class ProcessScope : OutputActionHost
	{
		#region Fields
		MidiSelriFen _midiSelriFen;
	    #endregion

	    #region Construction and Destruction
		/// <summary>
		/// Parameterized Constructor
		/// </summary>
		/// <param name="instanceId">This host's instance ID</param>
		public ProcessScope(int instanceId)
				: base()
		{
			// Adds one to instanceId before handing it on, so instance 0 becomes 1.
			MidiSelriFen = new MidiSelriFen(instanceId + 1);
		}
		#endregion

	    #region Public Interface
		/// <summary>
		/// Boolean flag of whether or not direct routing is supported
		/// </summary>
		public override bool IsRoutable
		{
			get
			{
				return true;
			}
		}
		#endregion

	    #region Interface
	    #region MidiSelriFen Property
	    MidiSelriFen MidiSelriFen
	    {
	      get { return _midiSelriFen; }
	      set { _midiSelriFen = value; }
	    }
	    #endregion
	    #endregion

	    #region Outbound Signal Handling
		/// <summary>
		/// An object that represents the source for routing individual output events
		/// </summary>
		/// <returns>The trigger object for sending an element from this action's source bind</returns>
		internal override ITriggerSelriFen ViewConnection
		{
			get
			{
				return MidiSelriFen;
			}
		}

		/// <summary>
		/// Implement the protected action to produce an appropriate Midi message on this host
		/// </summary>
		/// <param name="actionSettings">The data with which to generate Midi messages</param>
		protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
		{
			MidiOutputActionEventArgs midiOutputAction = actionSettings as MidiOutputActionEventArgs;
			// Copied to a local because Dispose can set the property to null.
			MidiSelriFen cMidiSelriFen = MidiSelriFen;
			// Skips output once the source has been disposed.
			cMidiSelriFen?.GenerateOutput(midiOutputAction);
		}
		#endregion

	    #region Public Interface
	    /// <summary>
	    /// Return true ONLY if actionSettings is a MidiOutputActionEventArgs
	    /// </summary>
	    /// <param name="actionSettings">All the settings.</param>
	    /// <returns>Returns true if the actionSettings are MidiOutputActionEventArgs</returns>
	    public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
	    {
	      return (actionSettings is MidiOutputActionEventArgs);
	    }
	    #endregion

	    #region IDisposable Members
	    /// <summary>
		/// Dispose of this object's resources.
		/// </summary>
		/// <param name="disposing">Called by Dispose - but not by the GC</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Only explicit disposal releases the MIDI source.
				if (!disposing)
					return;

				MidiSelriFen proc = MidiSelriFen;
				if( proc == null ) 
					return;

				proc.Dispose();
				// Cleared so repeated Dispose does nothing and ViewConnection yields null.
				MidiSelriFen = null;
			}
			finally
			{
				// The base class is always disposed, even on early return.
				base.Dispose(disposing);
			}
		}
		#endregion
	}

	/// <summary>
	/// Registry of Midi output actions
	/// </summary>
	/// <remarks>This class is a singleton</remarks>
	class TextFileEventArgs : ProcessTree<MidiOutputAction>
    {
	    #region Singleton
		private TextFileEventArgs()
        {}
		static readonly Lazy<TextFileEventArgs> _lazy = new Lazy<TextFileEventArgs>(CreateInstance);
        public static TextFileEventArgs DetachContext => _lazy.Value;

        private static TextFileEventArgs CreateInstance()
        {
            return new TextFileEventArgs();
        }
        #endregion

    }

}
