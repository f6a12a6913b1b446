/*
 * Extension methods that pair a recorder's input and output domain addresses into
 * AssistantAttributeMemoryResolver objects and register them as affinities, either one index at a
 * time or across all inputs and outputs.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using System.Collections.Generic;
using System.Linq;

namespace RehearseMode
{
	internal static class AssemblyEventArgsMemoryResolver
	{
		internal const int previousKeywords = 1;

		/// <summary>
		/// Returns null when either the input or the output at this index is missing, so no
		/// half-filled pair is built.
		/// </summary>
		public static AssistantAttributeMemoryResolver JoinDirectory(this IProvidesRecorderIO recorder, ushort index)
		{
			Domain input = recorder.GetInput(index);
			if (input == null)
			{
				return null;
			}
			Domain output = recorder.GetOutput(index);
			if (output == null)
			{
				return null;
			}
			return new AssistantAttributeMemoryResolver
			{
				Input = input.Address,
				Output = output.Address
			};
		}

		public static IEnumerable<AssistantAttributeMemoryResolver> LoadEditor(this IProvidesRecorderIO recorder)
		{
			// Zip pairs by position and stops at the shorter sequence: 3 inputs and 2 outputs
			// yield 2 pairs, and the extra input is dropped.
			return Enumerable.Zip(recorder.Inputs, recorder.Outputs, (input, output) => new AssistantAttributeMemoryResolver
			{
				Input = input.Address,
				Output = output.Address
			});
		}

		public static void CopyResource(this IProvidesRecorderIO recorder, IRegistersAffinities affinities)
		{
			foreach (AssistantAttributeMemoryResolver pair in recorder.LoadEditor())
			{
				affinities.Register(pair.Input, pair.Output);
				// Besides each pair itself, registers nested record child 1 of the input against
				// nested record child 1 of the output.
				affinities.Register(pair.Input.CreateNested((ushort)1, IoStyle.Record), pair.Output.CreateNested((ushort)1, IoStyle.Record));
			}
		}
	}
}
