/*
 * Hidden assigner function that forwards each TabletDataValueEventArgs input to a callback given
 * at construction; inputs of other ValueEventArgs types are ignored, as is every input when the
 * callback is null.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;
using System;

namespace PRIRORA.TabletBridge
{
	public class TabletConnectionAssignerFunction : AssignerFunction
	{
		readonly Action<TabletDataValueEventArgs> connectivityAction;
		public TabletConnectionAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
			Action<TabletDataValueEventArgs> connectivityAction)
			: base(name, regularity, regular, index, DisplayAs.Hidden, new TabletDataValueEventArgs(),
				InputValidity.InputHidden, OutputValidity.OutputHidden)
		{
			this.connectivityAction = connectivityAction;
		}

		protected override void Input(ValueEventArgs e)
		{
			if (e is TabletDataValueEventArgs value)
			{
				if (connectivityAction != null)
				{
					connectivityAction.Invoke(value);
				}
			}
		}
	}
}
