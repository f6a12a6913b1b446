using System.Collections.Generic;
using System.Text;
using System.Threading;

using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	using RackCachePool = Dictionary<ConnectionTable, EffectsRackRegistryTree>;
	using RackVariable = Dictionary<ConnectionTable, EventAssignerControl>;

	/// <summary>
	/// Function group whose functions are linked to the effect that currently
	/// occupies the effects rack slot of the group.
	/// </summary>
	public class EffectFunctionGroup : MenuStream
	{
		protected static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("EffectFunctionGroup", true);
		/// <summary>
		/// Queue for each channel's registry trees.
		/// </summary>
		private static readonly EffectsRackRegistryTreeQueue s_channelRegistryTreeQueue = new EffectsRackRegistryTreeQueue();
		private static readonly RackCachePool s_effectsRackCache = new RackCachePool();
		private readonly ReadonlyLedAssignerFunction m_setAsDisplayButton;
		private static readonly RackVariable s_slotContent = new RackVariable();

		private static readonly NetworkFunctionId s_noFunction = new NetworkFunctionId("No Function", AssignerRegularity.Disabled, 0, 0,
																				AssignerFunctionLocation.Internal);
		/// Command function name to reset to the default.
		public const string DefaultEffectParameters = "EffectIn()";
		/// Command function name to reset colors to the default ones.
		public const string ResetColors = "EffectReset()";

		private EffectsRackSlotContentValueEventArgs m_effect;
		public event EffectChangedEventHandler EffectChanged;
		private readonly EffectsRackRegistryTree m_effectGroup;
		private readonly EffectsRackType effectsRackType;
		private int m_slotSlaveRegular = -1;
		private static readonly Dictionary<EffectsRackType, string> sr_effectTypeNamePrefix = new Dictionary<EffectsRackType, string>();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="controlId"> The group function.</param>
		/// <param name="effectsRackType"> Function group effects rack type.</param>
		/// <param name="setAsDisplayButton"> Name of the optional indicator function.</param>
		public EffectFunctionGroup(FunctionGroupId controlId, EffectsRackType effectsRackType, string setAsDisplayButton = null)
			: base(controlId)
		{
			this.effectsRackType = effectsRackType;
			if (!string.IsNullOrEmpty(setAsDisplayButton))
			{
				// The lamp uses the group's own regularity, regular and index, and its status is
				// Blinking.
				this.m_setAsDisplayButton = new ReadonlyLedAssignerFunction(setAsDisplayButton, controlId.Regularity, controlId.Regular, controlId.Index,
																			LedStatus.Blinking);
			}
			var tablein = new ConnectionTable(controlId.Regularity, controlId.Regular, controlId.Index);
			// Groups with the same regularity, regular and index share one registry tree and one
			// slot-content control. Only the first constructed group creates them.
			if (!s_effectsRackCache.TryGetValue(tablein, out m_effectGroup))
			{
				m_effectGroup = new EffectsRackRegistryTree("EffectSlave", controlId.Regularity, controlId.Regular, controlId.Index);
				s_effectsRackCache.Add(tablein, m_effectGroup);
			}
			m_effectGroup.ClearDisk(this);
			EventAssignerControl eventAssignerControl;
			bool isNewControl = false;
			if (!s_slotContent.TryGetValue(tablein, out eventAssignerControl))
			{
				eventAssignerControl = new EventAssignerControl(controlId.Name + "_SlotContentHelperCtl", controlId.Regularity, controlId.Regular,
															   controlId.Index);
				isNewControl = true;
				s_slotContent.Add(tablein, eventAssignerControl);
			}
			// Every instance subscribes, so each group sharing this control receives the
			// slot-content events.
			eventAssignerControl.DisplayChanged += SlotContentHelperDisplayChanged;
			eventAssignerControl.PrepareChanged += SlotContentHelperPrepareChanged;
			// The helper control is assigned to "FXRackSlotContent" only once per connection
			// table. Later groups only subscribe to the existing control.
			if (isNewControl)
			{
				Assigner.TheAssigner.AssignByName(eventAssignerControl, "FXRackSlotContent", controlId.Regularity, controlId.Regular, 0,
												AssignerFunctionLocation.AssignerRegistry);
			}
		}

		/// <summary>Queue the master and slave channels of the incoming effect.</summary>
		/// <param name="effectsRackSlotContent"> The incoming effect.</param>
		private static void CheckReuse(EffectsRackSlotContentValueEventArgs effectsRackSlotContent)
		{
			s_channelRegistryTreeQueue.InsertPane(effectsRackSlotContent.EffectsRackType, effectsRackSlotContent.MasterRegularity,
										 effectsRackSlotContent.MasterRegular);
			foreach (int slaveRegular in effectsRackSlotContent.SlaveRegulars)
			{
				s_channelRegistryTreeQueue.InsertPane(effectsRackSlotContent.EffectsRackType, effectsRackSlotContent.SlaveRegularity, slaveRegular);
			}
		}

		/// <summary>
		/// Store the new slot content, relink the group's functions and
		/// update the indicators and observers.
		/// </summary>
		private void Disperse(EffectsRackSlotContentValueEventArgs effectsRackSlotContent)
		{
			if (effectsRackSlotContent != null)
			{
				// The master and slave channels are queued before the content is stored. A null
				// content (slot cleared or invalid) queues nothing.
				CheckReuse(effectsRackSlotContent);
			}
			bool lockTaken = false;
			object syncRoot = null;
			try
			{
				// One lock object shared through MenuService guards every group. The overload with
				// ref lockTaken lets the finally block release it only if it was actually taken.
				// Clearing the slave selection makes a new effect link to its master channel
				// first.
				Monitor.Enter(syncRoot = MenuService.categoryEnabled, ref lockTaken);
				m_effect = effectsRackSlotContent;
				m_slotSlaveRegular = -1;
				base.DisconnectImage();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncRoot);
				}
			}
			// This runs after the lock is released, so lamp updates and EffectChanged listeners
			// never run while the shared lock is held.
			UpdateButtonState();
		}

		/// <summary> Link the nodes to a new effect.</summary>
		protected override NetworkFunctionId FormatDomain(NetworkFunctionId networkId)
		{
			// Functions that are not generic group functions pass through unchanged.
			if (networkId.Regularity != AssignerRegularity.GenericGroup)
			{
				return networkId;
			}
			// With no effect, an Error effect or a RackDriver effect, every group function maps to
			// the disabled placeholder.
			if (m_effect == null || m_effect.EffectsRackType == EffectsRackType.Error ||
				m_effect.EffectsRackType == EffectsRackType.RackDriver)
			{
				return s_noFunction;
			}
			// A group of type Error accepts an effect of any type. Any other group links only to
			// effects of its own type.
			if (m_effect.EffectsRackType != effectsRackType && effectsRackType != EffectsRackType.Error)
			{
				return s_noFunction;
			}
			string name;
			if (networkId.Name == DefaultEffectParameters)
			{
				name = GetEffectNamePrefix(m_effect.EffectsRackType, "In");
			}
			else if (networkId.Name == ResetColors)
			{
				name = GetEffectNamePrefix(m_effect.EffectsRackType, "Reset");
			}
			else
			{
				name = networkId.Name;
			}
			// A selected slave (zero or more) takes priority. Otherwise the function links to the
			// effect's master channel.
			if (m_slotSlaveRegular >= 0)
			{
				return new NetworkFunctionId(name, m_effect.SlaveRegularity, m_slotSlaveRegular, networkId.Index, networkId.Location);
			}
			return new NetworkFunctionId(name, m_effect.MasterRegularity, m_effect.MasterRegular, networkId.Index,
										networkId.Location);
		}

		/// <summary> Return the name prefix for the given rack effect type.</summary>
		private static string GetEffectNamePrefix(EffectsRackType type, string suffix)
		{
			string prefix;
			// With no stored prefix, the enum name is used. For example, a type named X with
			// suffix "In" gives "XIn".
			if (!sr_effectTypeNamePrefix.TryGetValue(type, out prefix))
			{
				prefix = type.ToString();
			}
			return prefix + suffix;
		}

		private bool m_notEnabled;

		/// <summary>
		/// Gets called when any live effect slot content received new info.
		/// </summary>
		private void SlotContentHelperDisplayChanged(object sender, ValueEventArgs e)
		{
			// Display changes are ignored until the content is valid. Event args of another type
			// arrive as null and clear the effect.
			if (m_notEnabled)
			{
				var value = e as EffectsRackSlotContentValueEventArgs;
				Disperse(value);
			}
		}

		/// <summary>
		/// Gets called when the validity of the slot content changes.
		/// </summary>
		private void SlotContentHelperPrepareChanged(object sender, PrepareEventArgs e)
		{
			// While the content is not valid, the group is cleared with a null effect so its
			// functions map to no function.
			m_notEnabled = e.OutputValid == OutputValidity.Valid;
			if (!m_notEnabled)
			{
				Disperse(null);
			}
		}

		/// <summary>
		/// Updates the indicator and the slave selection and notifies observers.
		/// </summary>
		private void UpdateButtonState()
		{
			// The lamp lights only when the effect type equals the group's type exactly. The slave
			// selection is sent only in that case.
			var networkUpdate = m_effect != null && m_effect.EffectsRackType == effectsRackType;
			if (m_setAsDisplayButton != null)
			{
				m_setAsDisplayButton.SendToDisplays(networkUpdate ? LedValueEventArgs.On : LedValueEventArgs.Off);
			}
			if (networkUpdate)
			{
				m_effectGroup.SendToDisplays(new IntValueEventArgs(m_slotSlaveRegular));
			}
			// Copying the handler to a local keeps a concurrent unsubscribe from nulling it
			// between the check and the call.
			var effectChanged = EffectChanged;
			if (effectChanged != null)
			{
				effectChanged(m_effect, m_slotSlaveRegular);
			}
		}

		/// <summary>
		/// Gets called when a live effect slot function is triggered.
		/// </summary>
		internal void ToggleConfig(int slotID)
		{
			// Slot triggers are ignored while the group holds no effect.
			if (m_effect != null)
			{
				bool lockTaken = false;
				object syncRoot = null;
				try
				{
					Monitor.Enter(syncRoot = MenuService.categoryEnabled, ref lockTaken);
					// The new slave number takes effect on the next relink. A value below zero
					// sends the functions back to the master channel.
					m_slotSlaveRegular = slotID;
					base.DisconnectImage();
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(syncRoot);
					}
				}
				UpdateButtonState();
			}
		}

		/// <summary>
		/// Writes the group's effect state to the console.
		/// </summary>
		protected override void ReduceFile()
		{
			base.ReduceFile();
			var stringBuilder = new StringBuilder();
			if (m_effect != null)
			{
				stringBuilder.Append(m_effect.EffectsRackType.ToString()).Append(", Master ").Append(m_effect.MasterRegularity)
					.Append(" ").Append(m_effect.MasterRegular).Append(", Slaves ").Append(m_effect.SlaveRegularity);
				foreach (int slaveRegular in m_effect.SlaveRegulars)
				{
					stringBuilder.Append(" ").Append(slaveRegular);
				}
			}
			System.Console.WriteLine("Group Effect Type: {0}", effectsRackType);
			System.Console.WriteLine("Group's EffectsRack slot's content: {0}", stringBuilder);
			System.Console.WriteLine("Group's current m_slotSlaveRegular: {0}", m_slotSlaveRegular);
		}

		/// <summary>
		/// Queue of the channels' registry trees.
		/// </summary>
		public static EffectsRackRegistryTreeQueue RegisterQueue
		{
			get
			{
				return s_channelRegistryTreeQueue;
			}
		}
	}
}
