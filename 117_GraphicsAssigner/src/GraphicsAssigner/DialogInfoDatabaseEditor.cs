using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Wrapper class for effect function options
	/// </summary>
	internal class DialogInfoDatabaseEditor : IComparable<DialogInfoDatabaseEditor>
	{
		private readonly int optionIndex;
		private readonly ResourceHelperDatabaseEditor outputFunction;
		private readonly DirectoryDesignerDatabaseEditor selectControl;
		private readonly EditorTableDatabaseEditor group;

		public DialogInfoDatabaseEditor(FunctionId functionId, int groupRegular, EditorTableDatabaseEditor group)
		{
			this.group = group;

			// NOTE! Hack, the AssignerFunction does not have this as public
			// so it has to be calculated here
			int delta = AssignerRegularityHelper.ToIndex(
				AssignerRegularity.Regular, groupRegular) * 12 + 1;
			// Option index is the regular offset within the group: the group's regular index times
			// 12 plus 1. With group index 2, delta is 25, so regular 27 gives option 2.
			this.optionIndex = functionId.Regular - delta;
			this.selectControl = new DirectoryDesignerDatabaseEditor(functionId, this);
			this.outputFunction = new ResourceHelperDatabaseEditor(functionId, this);
		}

		public EditorTableDatabaseEditor Group
		{
			get { return this.group; }
		}

		public DirectoryDesignerDatabaseEditor BatchBuildMemory
		{
			get { return this.selectControl; }
		}

		/// <summary>
		/// Returns whether the select control is on.
		/// </summary>
		public bool JoinCondition
		{
			get { return this.selectControl.IsOn; }
		}

		public void SortStream(PrepareEventArgs prepareData)
		{
			this.outputFunction.AllocateRegistry(prepareData);
		}

		public void DisconnectStub(ValueEventArgs value)
		{
			this.outputFunction.SendToDisplays(value);
			// The selected index is published only when the option is lit and the manager's flag
			// allows it.
			if (this.Group.Manager.TestEmulator && this.JoinCondition)
			{
				this.Group.Manager.SelectedIndexFunction.EditResource = this.optionIndex;
			}
		}

		public void TestEmulator(ValueEventArgs value)
		{
			SwitchValueEventArgs switchValueEventArgs;
			if (null != (switchValueEventArgs = value as SwitchValueEventArgs))
			{
				// Only switch values are forwarded; the manager handles selection across options.
				this.Group.Manager.PublishEditor(this, switchValueEventArgs);
			}
		}

		public void ExtractBuilder(SwitchValueEventArgs value)
		{
			// This hack has been instated because the LayerSelectFunction has no way of knowing
			// when the mode has been selected.
			this.selectControl?.Send(value);
		}


		public int CompareTo(DialogInfoDatabaseEditor b)
		{
			// Orders by the group's SortStream first, then by option index within a group.
			int compared = this.Group.SortStream.CompareTo(b.Group.SortStream);
			if (compared == 0)
			{
				return this.optionIndex.CompareTo(b.optionIndex);
			}
			return compared;
		}
	}
}
