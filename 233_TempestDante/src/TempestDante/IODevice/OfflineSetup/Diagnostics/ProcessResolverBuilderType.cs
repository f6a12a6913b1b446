/*
 * Registers a shared console command named DEASSIGN that removes the assignment between an offline
 * device configuration and a device. The argument descriptor from the base type is used twice:
 * once to declare the mandatory UID and once to read its parsed value. The UID must fit in 16 bits
 * before the offline configuration store receives it.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	[Export(typeof(IOfflineSetupCommand)), PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ProcessResolverBuilderType : DiskServiceBuilderType, IOfflineSetupCommand
	{
		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd( "DEASSIGN", "Unmakes an existing assignment between an offline configuration and a device.", ChangeNode,
			                new MandatoryArgument( parentName, "UID (int) of the offline device configuration at which an assignment is to be unmade." ) );
		}// ()

		private void ChangeNode( UserArgumentValues parentName )
		{
			int configUid;
			// The command stops here if the argument cannot be read as an int.
			if( !parentName.GetInt32ValueForArgument( DiskServiceBuilderType.parentName, out configUid ) )
				return;

			// A UID above 65535 or negative does not fit the 16-bit configuration number and is rejected.
			if( configUid < ushort.MinValue || configUid > ushort.MaxValue )
			{
				Console.WriteLine( $"Failed to unmake any assignment with UID {configUid}." );
				return;
			}

			// The cast cannot lose data because the range check above passed. A false result gives
			// the same failure message as an out-of-range UID.
			if( !OfflineDevicesConfig.DeassignConfiguration( (ushort)configUid ) )
			{
				Console.WriteLine( $"Failed to unmake any assignment with UID {configUid}." );
				return;
			}

			Console.WriteLine( $"Unmade assignment at {configUid}." );
		}// ()
	}// type
}// namespace
