using System;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// A host type for receiving EventInputActionEventArgs that are routed without any translation
	/// </summary>
	class StreamStream : InputActionHost
	{

		#region Construction and Destruction
		/// <summary>
		/// Parameterized constructor
		/// </summary>
		/// <param name="fireHandler">The action fire handler</param>
		public StreamStream(InputAction.FireHandler fireHandler)
				: base(fireHandler)
		{}
		#endregion

		#region Public Interface
		/// <summary>
		/// Boolean flag of whether or not direct routing is supported
		/// </summary>
		public override bool IsRoutable
		{
			get
			{
				// Events are routed without translation through this host, never bound directly.
				return false;
			}
		}

		/// <summary>
		/// Tells whether this host processes the specified settings
		/// </summary>
		/// <param name="actionSettings">Settings to check</param>
		/// <returns>True if this host knows how to use the provided data</returns>
		public override bool ProcessesSettings(InputActionEventArgs actionSettings)
		{
			// Only plain event settings are accepted; GPIO, MIDI and timecode settings go to their
			// own hosts.
			return actionSettings is EventInputActionEventArgs;
		}
		#endregion

		#region Outbound Signal Handling
		/// <summary>
		/// An object that represents the destination for routing individual input events
		/// </summary>
		/// <returns>The trigger object for sending an element to this action's destination bind</returns>
		internal override ITriggerSignalDest ListBookmark
		{
			get
			{
				// No destination object exists, which fits IsRoutable being false.
				return null;
			}
		}
		#endregion

	}

}
