/*
 * Provides an assigner function shown as a switch that starts with empty connection data, invalid
 * input and output validity, and unknown units. Incoming values are passed to the callback
 * supplied at construction.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ControllerConnectionAssignerFunction : AssignerFunction
    {
		private readonly Action<ConnectionDataValueEventArgs> rootLockAndwrapperAvailable;

		public ControllerConnectionAssignerFunction(string name, 
												    AssignerRegularity regularity, 
												    int regular, 
												    int index, 
												    Action<ConnectionDataValueEventArgs> connectivityAction)
			: base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, new ConnectionDataValueEventArgs(),
			InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, default(LedColourType), true)
		{
			rootLockAndwrapperAvailable = connectivityAction;
		}

		/// <summary>
		/// Input that is not ConnectionDataValueEventArgs is ignored, and so is any input when no
		/// callback was supplied.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			ConnectionDataValueEventArgs selectedServers = e as ConnectionDataValueEventArgs;
			if (selectedServers != null)
			{
				if (rootLockAndwrapperAvailable != null)
				{
					rootLockAndwrapperAvailable(selectedServers);
				}
			}
		}
    }
}
