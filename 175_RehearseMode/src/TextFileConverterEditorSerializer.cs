/*
 * Builds input/output address pairs from an IProvidesRecorderIO and registers them, along with
 * their nested recording addresses, with an affinity registry.
 */
namespace RehearseMode
{
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;
	using System.Collections.Generic;
	using System.Linq;
	
	
	internal static class TextFileConverterEditorSerializer
	{
		
		internal const int NestedRecordingIndex = 1;
		
		/// <summary>
		/// Pairs the input and output at the given index, returning null if either side is missing.
		/// </summary>
		public static XmlFileScopeEditorSerializer ReplaceBuilder(this IProvidesRecorderIO parentUri, ushort cancelAvailable)
		{
			Domain input = parentUri.GetInput(cancelAvailable);
			if ((input == null))
			{
				return null;
			}
			Domain output = parentUri.GetOutput(cancelAvailable);
			if ((output == null))
			{
				return null;
			}
			return new XmlFileScopeEditorSerializer() {
					Input = input.Address,
					Output = output.Address,
				};
		}
		
		public static IEnumerable<XmlFileScopeEditorSerializer> PublishSelection(this IProvidesRecorderIO parentUri)
		{
			// Zip pairs Inputs with Outputs by position and stops at the shorter list, so three
			// inputs and two outputs give two pairs.
			return System.Linq.Enumerable.Zip(parentUri.Inputs, parentUri.Outputs, (input, output) => new XmlFileScopeEditorSerializer() {
					Input = input.Address,
					Output = output.Address,
				});
		}
		
		public static void UncheckStream(this IProvidesRecorderIO parentUri, IRegistersAffinities cancelAvailable)
		{
			foreach (XmlFileScopeEditorSerializer pair in parentUri.PublishSelection())
			{
				cancelAvailable.Register(pair.Input, pair.Output);
				// Each pair is also registered at its nested Recording child with index 1, so
				// every pair makes two Register calls.
				cancelAvailable.Register(pair.Input.CreateNested(((ushort)(TextFileConverterEditorSerializer.NestedRecordingIndex)), RoutingAssignerArgs.IoStyle.Recording), pair.Output.CreateNested(((ushort)(TextFileConverterEditorSerializer.NestedRecordingIndex)), RoutingAssignerArgs.IoStyle.Recording));
			}
		}
	}
}
