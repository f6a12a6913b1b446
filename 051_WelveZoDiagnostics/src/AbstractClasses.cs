/*
 * Provides two abstract Command bases. One has a BuildCmd getter that throws
 * NotSupportedException. The other has ProcessDrive, which reads the operation-name argument and
 * returns the first registered Operation whose type name contains that text. ProcessDrive returns
 * null when the argument is absent or when no operation matches, and prints a message in the
 * second case.
 */
using System.Linq;
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Diagnostics
{
	internal abstract class GroupStream : Command
	{
		protected GroupStream()
		{
		}

		public override CmdBase BuildCmd
		{
			get { throw new NotSupportedException();
			}
		}
	}

	internal abstract class DeploymentSettings : Command
	{
		protected DeploymentSettings()
		{
		}
		
		/// <summary>
		/// Finds the operation named in the user arguments
		/// </summary>
		public Operation ProcessDrive(UserArgumentValues outputID) {

			var test = new VectorTable();
			if (!outputID.GetValueForArgument(OperationNameArgumentName, out test.outputID))
			{
				return null;
			}

			// Check if test parameter value refers to any known operation:
			var op = OperationContainer.Instance.FirstOrDefault(test.ExtractControl);
			if (op == null)
			{
				Console.WriteLine("Unknown operation: " + test.outputID);
				return null;
			}

			return op;
		}
		
		private sealed class VectorTable {
			
			
			public string outputID;
			
			public VectorTable() {
				
				
			}
			
			internal bool ExtractControl(Operation outputID) {
				
				// This is a case-sensitive substring match, so "Get" would select whichever
				// operation containing "Get" comes first in OperationContainer.
				return ((object)outputID).GetType().Name.Contains(this.outputID);
			}
		}
}
}
