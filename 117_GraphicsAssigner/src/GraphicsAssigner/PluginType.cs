using System;
using System.Collections.Generic;
using System.Text;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;

using AssignerGroups;

namespace GraphicsAssigner
{
	/******************************************************************************/
	/*                            EFFECTS PLUGIN                                  */
	/******************************************************************************/

	/// <summary>
	/// Follows the FX rack slot content of the Layer it is within and redirects the
	/// effect functions to the Master or the selected Slave of that FX.
	/// The selection is shared between all instances with the same Function Group Id.
	/// </summary>
	public class PluginType : DomainService
	{
		/******************************************************************/
		/*/ Property names used to find EffectsRackShell/EffectsRackSlave  /*/
		public const string currentCaption = "EffectIn()";
		/// <summary>
		/// Both names are matched against the incoming function name in CloneMenu; any other name
		/// is redirected under its own name.
		/// </summary>
		public const string categoryLength = "EffectReset()";
		/******************************************************************/

		protected static readonly SeverityTraceSource dataEnabled = new SeverityTraceSource("EffectFunctionGroup", true);
		/// <summary>
		/// One shell is shared by every instance, so slots registered by one group stay registered
		/// for all of them.
		/// </summary>
		private static readonly AssistantInvoker s_fxRackShell = new AssistantInvoker();

		/*/ The static dictionary containing all the shared selector instances /*/
		private static readonly Dictionary<DriveTable, StreamStack> s_sharedSelection = new Dictionary<DriveTable, StreamStack>();

		/// <summary>
		/// Stays null when no connection Led name was given; every use checks for null first.
		/// </summary>
		private readonly ReadonlyLedAssignerFunction m_connectionLedFunc = null;
		private EffectsRackSlotContentValueEventArgs m_currentContent = null;

		private static readonly LedValueEventArgs s_connectedLed = new LedValueEventArgs(LedStatus.On, LedColourType.Green);
		private static readonly LedValueEventArgs s_disconnectedLed = new LedValueEventArgs(LedStatus.Off, LedColourType.Green);

		/// <summary>
		/// Instances built with the same Regularity, Regular and Index share this selector, so a
		/// slave picked on one shows on all of them.
		/// </summary>
		private readonly StreamStack m_sharedSelector;

		private bool m_haveContentSelection = false;

		private readonly EffectsRackType m_shellType;

		/// <summary>
		/// -1 means no slave is picked and functions go to the Master; it is reset to -1 whenever
		/// the slot content changes.
		/// </summary>
		private int m_slotSlaveRegular = -1;

		/// <summary>
		/// Constructs the PluginType
		/// </summary>
		/// <param name="functionGroupId">The Function Group Id</param>
		/// <param name="effectsRackType">The FX type</param>
		/// <param name="connectionLedFunc">The optional connection Led function, undefined if empty</param>
		public PluginType(FunctionGroupId functionGroupId, EffectsRackType effectsRackType, string connectionLedFunc = null)
			: base(functionGroupId)
		{
			m_shellType = effectsRackType;

			if (!string.IsNullOrEmpty(connectionLedFunc))
			{
				m_connectionLedFunc = new ReadonlyLedAssignerFunction(connectionLedFunc, functionGroupId.Regularity, functionGroupId.Regular, functionGroupId.Index, LedStatus.Off);
			}

			DriveTable key = new DriveTable(functionGroupId.Regularity, functionGroupId.Regular, functionGroupId.Index);
			// The first instance for a key creates the selector and later ones reuse it; a second
			// Add with the same key would throw.
			if (!s_sharedSelection.TryGetValue(key, out m_sharedSelector))
			{
				m_sharedSelector = new StreamStack("EffectSlave", functionGroupId.Regularity, functionGroupId.Regular, functionGroupId.Index);
				s_sharedSelection.Add(key, m_sharedSelector);
			}

			m_sharedSelector.ConnectQueue(this);

			// And lastly assign to SlotContent for the change in slot content from the Layer we are within
			var function = new AutoEventAssignerControl(functionGroupId.Name + "_SlotContentHelperCtl", AssignerRegularity.NoFunction);
			function.DisplayChanged += new EventHandler<ValueEventArgs>(OnSlotContent);
			function.PrepareChanged += new EventHandler<PrepareEventArgs>(OnLayerPrepare);
			// Assign to a FX rack slotcontent with which we are within so that we get updates when content changes.
			Assigner.TheAssigner.AssignByName(function, "FXRackSlotContent", functionGroupId.Regularity, functionGroupId.Regular, 0, AssignerFunctionLocation.Mcs);
		}

		/// <summary>
		/// The event raised when the slot content or the selected slave changes.
		/// </summary>
		public event AspectLoader reasonInstance;

		/*/ The Id returned when there is no function to redirect to /*/
		private static readonly NetworkFunctionId s_noFunctionId = new NetworkFunctionId("No Function", AssignerRegularity.Dummy);
		private static readonly Dictionary<EffectsRackType, string> s_fxNames = new Dictionary<EffectsRackType, string>();

		/// <summary>
		/// The static instance of EffectsRackShell (The Shell Fx control)
		/// </summary>
		public static AssistantInvoker UpdatePath { get { return s_fxRackShell; } }

		/// <summary>
		/// Convert EffectsRackType to a function name
		/// </summary>
		/// <param name="effectsRackType">The EffectsRackType</param>
		/// <param name="suffix">The suffix appended to the name</param>
		/// <returns>The function name</returns>
		private static string GetFxFunctionName(EffectsRackType effectsRackType, string suffix)
		{
			string d;
			if (!s_fxNames.TryGetValue(effectsRackType, out d))
			{
				d = effectsRackType.ToString();
			}

			return d + suffix;
		}

		/// <summary>
		/// Send the connection status to the connection Led, the selected slave to the shared selector
		/// and notify the listeners of the current content.
		/// </summary>
		private void SendConnectionState()
		{
			// Content counts as connected exactly when CloneMenu redirects functions to it.
			bool isConnected = (m_currentContent != null) && (m_currentContent.EffectsRackType != EffectsRackType.NoAttachment) && (m_currentContent.EffectsRackType != EffectsRackType.NoEffect)
				&& ((m_currentContent.EffectsRackType == m_shellType) || (m_shellType == EffectsRackType.NoEffect));

			if (m_connectionLedFunc != null)
			{
				m_connectionLedFunc.SendToDisplays(isConnected ? s_connectedLed : s_disconnectedLed);
			}

			if (isConnected)
			{
				// The slave is only published while connected, so a group of a different type
				// never overwrites the shared selection.
				m_sharedSelector.SendToDisplays(new IntValueEventArgs(m_slotSlaveRegular));
			}

			// The event is copied to a local first so a handler removed between the null check and
			// the call cannot cause a null call.
			AspectLoader ev = reasonInstance;
			if (null != ev)
			{
				ev(m_currentContent, m_slotSlaveRegular);
			}
		}

		/// <summary>
		/// Handle the slot content changing
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Value event data</param>
		private void OnSlotContent(object sender, ValueEventArgs e)
		{
			// Content that arrives while the layer is not prepared is ignored; the next prepare or
			// content update brings the state back.
			if (m_haveContentSelection)
			{
				EffectsRackSlotContentValueEventArgs content = e as EffectsRackSlotContentValueEventArgs;
				SetSlotContent(content);
			}
		}
		/// <summary>
		/// Handle prepare changes if LayerContent ever gets disconnected
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Prepare value event data</param>
		private void OnLayerPrepare(object sender, PrepareEventArgs e)
		{
			// Any state other than Prepared clears the content, so functions stop being redirected
			// to a stale FX.
			m_haveContentSelection = (e.OutputValid == OutputValidity.Prepared);
			if (!m_haveContentSelection)
			{
				SetSlotContent(null);	// SlotContent unknown
			}
		}

		private static void RegisterFxRackSlots(EffectsRackSlotContentValueEventArgs content)
		{
			// The Master and its slaves (fellow parts/layers)
			s_fxRackShell.SortPlugin(content.EffectsRackType, content.MasterRegularity, content.MasterRegular);
			// Each slave is registered under SlaveRegularity and the master under
			// MasterRegularity, so the two may use different regularities.
			foreach (int iSlaveRegular in content.SlaveRegulars)
			{
				s_fxRackShell.SortPlugin(content.EffectsRackType, content.SlaveRegularity, iSlaveRegular);
			}
		}

		private void SetSlotContent(EffectsRackSlotContentValueEventArgs content)
		{
			if (content != null)
			{
				// Slots are registered before the lock so they exist in the shell before functions
				// are redirected to them.
				RegisterFxRackSlots(content);
			}

			// Content, slave and the regenerated reference change together under the shared lock,
			// so CloneMenu never sees new content with an old slave.
			lock (PackageQueue.uriCache)
			{
				m_currentContent = content;
				m_slotSlaveRegular = -1;

				GenerateReference();
			}

			// Runs outside the lock so Led and listener callbacks do not run while the lock is
			// held.
			SendConnectionState();
		}

		/// <summary>
		/// Potentially change the FunctionID for this Function.
		/// </summary>
		/// <param name="functionId">The Id of this function</param>
		/// <returns>The potentially modified Id value</returns>
		protected override NetworkFunctionId CloneMenu(NetworkFunctionId functionId)
		{
			if (functionId.Regularity != AssignerRegularity.FXRackContent)
			{
				// Not for us to actually process
				return functionId;
			}

			// Null content, NoAttachment and NoEffect all map to the dummy id, so the switch does
			// nothing.
			if ((m_currentContent == null) || (m_currentContent.EffectsRackType == EffectsRackType.NoAttachment) || (m_currentContent.EffectsRackType == EffectsRackType.NoEffect))
			{
				// No active Layer and/or not a FX/not connected
				return s_noFunctionId;
			}

			// A NoEffect instance accepts any FX type; a typed instance accepts only its own type.
			if ((m_currentContent.EffectsRackType != m_shellType) && (m_shellType != EffectsRackType.NoEffect))
			{
				// Not the Layer FX type as we are
				return s_noFunctionId;
			}

			// Select the appropriate FX function name
			string title;
			if (functionId.Name == currentCaption)
			{
				// Effect In function
				title = GetFxFunctionName(m_currentContent.EffectsRackType, "In");
			}
			else if (functionId.Name == categoryLength)
			{
				// Effect Reset function
				title = GetFxFunctionName(m_currentContent.EffectsRackType, "Reset");
			}
			else
			{
				// Unknown Function
				title = functionId.Name;
			}

			// Example: slave 2 selected gives (title, SlaveRegularity, 2, Index, Location); with
			// -1 the Master is used.
			if (m_slotSlaveRegular >= 0)
			{
				return new NetworkFunctionId(title, m_currentContent.SlaveRegularity, m_slotSlaveRegular, functionId.Index, functionId.Location);
			}

			// Return the Master
			return new NetworkFunctionId(title, m_currentContent.MasterRegularity, m_currentContent.MasterRegular, functionId.Index, functionId.Location);
		}

		/// <summary>
		/// Select the passed slave as the controlled FX
		/// </summary>
		/// <param name="slaveSelect">The new slave to control</param>
		internal void NavigateDirectory(int slaveSelect)
		{
			// A selection made without content is dropped, because SetSlotContent would reset it
			// to -1 anyway.
			if (m_currentContent != null)
			{
				lock (PackageQueue.uriCache)
				{
					m_slotSlaveRegular = slaveSelect;

					GenerateReference();
				}

				SendConnectionState();
			}
		}

		/// <summary>
		/// Save state for debugging purposes (write in warnings)
		/// </summary>
		protected override void SaveContext()
		{
			base.SaveContext();

			// m_currentContent is null while no slot content is known.
			StringBuilder info = new StringBuilder(m_currentContent == null ? "None" : m_currentContent.EffectsRackType.ToString());

			if (m_currentContent != null)
			{
				info.Append(", Master ").Append(m_currentContent.MasterRegularity).Append(" ").Append(m_currentContent.MasterRegular);

				info.Append(", Slaves ").Append(m_currentContent.SlaveRegularity);

				foreach (int registration in m_currentContent.SlaveRegulars)
				{
					info.Append(" ").Append(registration);
				}
			}

			Console.WriteLine("Group Effect Type: {0}", m_shellType);
			Console.WriteLine("Group's EffectsRack slot's content: {0}", info);
			Console.WriteLine("Group's current m_slotSlaveRegular: {0}", m_slotSlaveRegular);
		}
	}
}
