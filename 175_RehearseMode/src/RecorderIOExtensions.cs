using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	internal static class RecorderIOExtensions
	{
		internal const int PartCount = 1;

		/// <summary>
		/// Find an assignment for the given output index.
		/// </summary>
		/// <param name="iProvidesRecorderIO"></param>
		/// <param name="outputIndex"></param>
		/// <returns>null if outputIndex is invalid, otherwise a assignment structure.</returns>
		[CanBeNull]
		public static StreamHelperSymbolSite GetAssignment([NotNull] this IProvidesRecorderIO iProvidesRecorderIO, ushort outputIndex)
		{
			// Ignore PartCount, use just part 0.
			var input = iProvidesRecorderIO.GetInput(outputIndex);
			if (input == null) return null;
			var output = iProvidesRecorderIO.GetOutput(outputIndex);
			if (output == null) return null;

			return new StreamHelperSymbolSite { Input = input.Address, Output = output.Address };
		}

		/// <summary>
		/// Find all the inputs and outputs that should be assigned from this recorder IO.
		/// </summary>
		/// <returns>an enumeration of assignments.</returns>
		public static IEnumerable<StreamHelperSymbolSite> GetAssignments([NotNull] this IProvidesRecorderIO iProvidesRecorderIO)
		{
			// Zip stops at the shorter sequence, so extra inputs or outputs get no assignment.
			return iProvidesRecorderIO.Inputs.Zip(iProvidesRecorderIO.Outputs,
				(input, output) => new StreamHelperSymbolSite { Input = input.Address, Output = output.Address });
		}

		/// <summary>
		/// Uses "rehearse mode" assignment procedure to link up all inputs and outputs
		/// on a recorder.
		/// </summary>
		/// <param name="iProvidesRecorderIO"></param>
		/// <param name="registersAffinities"></param>
		public static void RegisterAffinities([NotNull] this IProvidesRecorderIO iProvidesRecorderIO, IRegistersAffinities registersAffinities)
		{
			foreach (var streamHelper in iProvidesRecorderIO.GetAssignments())
			{
				// Both the base addresses and their nested element 1 are registered as affinities.
				registersAffinities.Register(streamHelper.Input, streamHelper.Output);
				registersAffinities.Register(streamHelper.Input.CreateNested(1, RoutingAssignerArgs.IoStyle.Normal),
					streamHelper.Output.CreateNested(1, RoutingAssignerArgs.IoStyle.Normal));
			}
		}
	}
}
