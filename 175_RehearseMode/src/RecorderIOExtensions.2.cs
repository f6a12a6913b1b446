/*
 * Builds input/output address pairs from a recorder and registers them as affinities, both as they
 * are and at their nested component addresses.
 */
namespace RehearseMode
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;

	static class RecorderIOExtensions
	{
		internal const int NestedComponentIndex = 1;

		/// <summary>
		/// Pairs the input and the output at the same index; if either is missing, returns null
		/// rather than a half-filled pair.
		/// </summary>
		public static ActionScopeMethodTree GetPathIO(this IProvidesRecorderIO recorder, ushort index)
		{
			var input = recorder.GetInput (index);
			if (input == null)
			{
				return null;
			}
			
			var output = recorder.GetOutput (index);
			if (output == null)
			{
				return null;
			}
			
			return new ActionScopeMethodTree { Input = input.Address, Output = output.Address };
		}
	
		public static IEnumerable<ActionScopeMethodTree> GetPathIOs(this IProvidesRecorderIO recorder)
		{
			// Zip pairs by position and stops at the shorter sequence, so unmatched trailing
			// inputs or outputs are dropped.
			return recorder.Inputs.Zip (recorder.Outputs, delegate (Domain input, Domain output)
			{
				return new ActionScopeMethodTree
				{
					Input = input.Address,
					Output = output.Address
				};
			});
		}
		
		public static void RegisterAffinities(this IProvidesRecorderIO recorder, IRegistersAffinities registry)
		{
			foreach (var current in GetPathIOs (recorder))
			{
				registry.Register (current.Input, current.Output);
				// Each pair is registered twice, once directly and once at nested component 1 of
				// both addresses; two pairs give four Register calls.
				registry.Register (current.Input.CreateNested ((ushort)1, RoutingAssignerArgs.IoStyle.Default), current.Output.CreateNested ((ushort)1, RoutingAssignerArgs.IoStyle.Default));
			}
		}
	}
}
