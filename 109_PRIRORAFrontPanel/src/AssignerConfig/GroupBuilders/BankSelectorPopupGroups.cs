/*
 * Builds the assigner groups behind a bank selector popup at three regularities: per surface, per
 * layer and per bank. MakeGroupIds produces a control and function group id pair for each regular
 * of a regularity. The three pair sequences feed both the public GroupIdsForStaticAssignment list
 * and the two build overrides. BuildControlGroups takes Item1 of each pair and fills a
 * ControlGroup with control names; BuildFunctionGroups takes Item2 and fills a FunctionGroup with
 * function names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
	class BankSelectorPopupGroups : GroupBuilder
	{
		/// <summary>
		/// GroupIds used for pre-defined Group Selection. These groups are owned by the Offline
		/// Setup, but also the core support the dynamically created groups with the same names.
		/// </summary>
		private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_surfaceGroupIds =
			MakeGroupIds("BankSelectorPopupSurfaceControls", "BankSelectorPopupSurfaceFunctions", AssignerRegularity.PerSurface);

		/// <summary>
		/// One pair per regular of AssignerRegularity.PerLayer, so the layer groups follow
		/// whichever layer that regular stands for.
		/// </summary>
		private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_layerGroupIds =
			MakeGroupIds("BankSelectorPopupLayersControls", "BankSelectorPopupLayersFunctions", AssignerRegularity.PerLayer);

		private static readonly IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> s_bankGroupIds =
			MakeGroupIds("BankSelectorPopupBanksControls", "BankSelectorPopupBanksFunctions", AssignerRegularity.PerBank);

		/// <summary>
		/// Lists surface pairs first, then layer pairs, then bank pairs; Concat is lazy, so the
		/// three sequences are read again each time this is enumerated.
		/// </summary>
		public static IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> GroupIdsForStaticAssignment =
			s_surfaceGroupIds.Concat(s_layerGroupIds).Concat(s_bankGroupIds);
		
		/// <summary>
		/// internal helper for static makers of group ids
		/// </summary>
		private static IEnumerable<Tuple<ControlGroupId, FunctionGroupId>> MakeGroupIds(string controlGroupName, string functionGroupName, AssignerRegularity regularity)
		{
			// Select is lazy, so each enumeration runs AllRegulars again and builds new tuples.
			// Both ids in a pair share the regularity, the regular and a last argument of 0. For
			// example, four regulars give four pairs.
			return regularity.AllRegulars().
				Select(regular => new Tuple<ControlGroupId, FunctionGroupId>(
					new ControlGroupId(controlGroupName, regularity, regular, 0),
					new FunctionGroupId(functionGroupName, regularity, regular, 0)));
		}

		protected override void BuildControlGroups()
		{
			// Each surface regular gets its own group, built from the control id (Item1) of its
			// pair.
			foreach (var groupId in s_surfaceGroupIds.Select(pair => new ControlGroup(pair.Item1)))
			{
				groupId.AddControl("BankSelectorPresetLayers");
				groupId.AddControl("BankSelectorUserLayers");

				groupId.AddControl("BankSelectorCurrentTile");
				groupId.AddControl("BankSelectorTileList");
				groupId.AddControl("BankSelectorSendBankToScreen");
				groupId.AddControl("CurrentScreenBank");
			}

			foreach (var groupId in s_layerGroupIds.Select(pair => new ControlGroup(pair.Item1)))
			{
				// Group that tracks a specific Layer, so with the _Color will Update when the layer changes.
				groupId.AddControl("BankSelectLayerPanel.SelectedButton");
				groupId.AddControl("BankSelectLayerPanel.Assigned");
				groupId.AddControl("BankSelectLayerPanel.Color");
				groupId.AddControl("BankSelectLayerPanel.Name");
				groupId.AddControl("BankSelectLayerPanel.Empty");
			}
			foreach (var groupId in s_bankGroupIds.Select(pair => new ControlGroup(pair.Item1)))
			{
				// Group that tracks a specific Bank, so with the _Color will Update when the Bank changes.
				groupId.AddControl("BankSelectBankPanel.SelectedButton");
				groupId.AddControl("BankSelectBankPanel.Assigned");
				groupId.AddControl("BankSelectBankPanel.Color");
				groupId.AddControl("BankSelectBankPanel.Name");
				groupId.AddControl("BankSelectBankPanel.Empty");
			}
		}

		protected override void BuildFunctionGroups()
		{
			// Uses the function id (Item2) of the same pairs that BuildControlGroups used, so each
			// function group lines up with a control group through a shared regularity and
			// regular.
			foreach (var groupId in s_surfaceGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
			{
				groupId.AddFunction("PopupSource1.SelectSystemLayerType", AssignerRegularity.PerConsole, 0, 0);
				groupId.AddFunction("PopupSource1.SelectUserLayerType", AssignerRegularity.PerConsole, 0, 0);
				groupId.AddFunction("PopupSource1.SelectTile", AssignerRegularity.PerConsole, 0, 0);
				groupId.AddFunction("PopupSource1.ChannelTileIDsAndNames", AssignerRegularity.PerConsole, 0, 0);
				groupId.AddFunction("PopupSource1.SendBankToScreen", AssignerRegularity.PerConsole, 0, 0);
				// Same PerConsole form as the five entries above, except that the last argument is
				// 1 instead of 0.
				groupId.AddFunction("AssignBankToScreen", AssignerRegularity.PerConsole, 0, 1);
			}

			foreach (var groupId in s_layerGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
			{
				// Layer and bank functions use the name-only overload, unlike the surface entries,
				// which pass PerConsole and two numbers.
				groupId.AddFunction("PopupSource1.SelectLayer");
				// LedOnId is not declared in this class; it is cast to FunctionId before it is
				// added.
				groupId.AddFunction((FunctionId)LedOnId);
				groupId.AddFunction("PopupSource1.LayerColour");
				groupId.AddFunction("PopupSource1.LayerName");
				groupId.AddFunction("PopupSource1.LayerEmpty");
			}
			foreach (var groupId in s_bankGroupIds.Select(pair => new FunctionGroup(pair.Item2)))
			{
				groupId.AddFunction("PopupSource1.SelectBank");
				groupId.AddFunction((FunctionId)LedOnId);
				groupId.AddFunction("PopupSource1.BankColour");
				groupId.AddFunction("PopupSource1.BankName");
				groupId.AddFunction("PopupSource1.BankEmpty");
			}
		}
	}
}
