/*
 * Builds one DeviceIO for each value that AssignerRegularityHelper.AllRegulars returns for the
 * IoStyle regularity. BuildDeviceIO stores the profile in a private helper, then maps each value
 * through ReplaceBuilder, which wraps one Io and one Component.
 */
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using aci = PRIRORA.CmdInterp.AliasCommandInterpreter;

namespace IpMidi
{
	class ActivityQueueEditorSerializer : DeviceIOBuilder
	{
		// activity
		public const int lastPathAndcontainerDisposed = int.MaxValue;
		// activity


		// structure
		const int containerInitializedAndcontainerDisposed = 1;
		// structure

		#region Constructs

		public ActivityQueueEditorSerializer()
		{
		}

		#endregion

		#region Methods
		// interface

		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			var treeNodeProviderEditorSerializer= new TreeNodeProviderEditorSerializer();
			// The helper holds the profile so that ReplaceBuilder, passed to Select as a method
			// group, can read Slot and IoStyle for every value.
			treeNodeProviderEditorSerializer.parentUri= ioFamilyProfile;

			// ToArray runs the query at once, while the profile is set.
			return AssignerRegularityHelper.AllRegulars(AssignerRegularity.IoStyle)
			.Select(treeNodeProviderEditorSerializer.ReplaceBuilder)
			.ToArray();
		}

		// interface

		#endregion


		private sealed class TreeNodeProviderEditorSerializer
		{
			public IoFamilyProfile parentUri;
			#region Operators
			/// <summary>
			/// The parameter hides the field, so the profile is reached through this.parentUri.
			/// </summary>
			internal DeviceIO ReplaceBuilder(int parentUri)
			{
				// The value is both the Io number, cast to ushort, and its decimal name; for
				// example, 3 gives number 3 and name "3".
				var ioHandler= new Io(this.parentUri.Slot, (ushort)parentUri, this.parentUri.IoStyle, parentUri.ToString(), Signals.FlowFromReplaceableContainer, lastPathAndcontainerDisposed);

				// Each DeviceIO gets exactly one Component, numbered 1 and named "1".
				var addressingHandler= new Component(ioHandler, (ushort)1, 1.ToString(), Signals.FlowFromReplaceableContainer, lastPathAndcontainerDisposed);
				var ioChannel= new DeviceIO(ioHandler, new Component[]{ addressingHandler });

				return ioChannel;
			}
			#endregion
		}
	}
}
