/*
 * Static caches that hand out function ids, creating each underlying function object once per key
 * under a separate lock for each cache. QuoteReference keys display functions by name, app name
 * and colour type, and GenerateDockingPane keys colour functions by colour type alone.
 * DisableWindow keys format functions by regularity, regular, owner name and visibility, and each
 * of these returns the cached object's Id. UncheckMethod instead builds the id directly and
 * records it in a set, creating an AddinType only the first time an id is seen.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public static class SymbolAttribute
	{
		private static readonly Dictionary<Tuple<string, LedColourType>, DeploymentType> displayFunctions = new Dictionary<Tuple<string, LedColourType>, DeploymentType>();

		private static readonly Dictionary<Tuple<AssignerRegularity, int, string, bool>, SelectionList> regularFormatFunctions = new Dictionary<Tuple<AssignerRegularity, int, string, bool>, SelectionList>();

		private static readonly HashSet<FunctionId> legendIds = new HashSet<FunctionId>();

		private static readonly Dictionary<LedColourType, PaneStream> colourFunctions = new Dictionary<LedColourType, PaneStream>();

		private static readonly object displayLock = new object();

		private static readonly object regularFormatLock = new object();

		private static readonly object legendLock = new object();

		private static readonly object colourLock = new object();

		public static FunctionId QuoteReference(string name, LedColourType colourType = 0, string appName = null)
		{
			DeploymentType displayFunction;
			// A null name counts as empty, and name and app name are joined after the name's length,
			// so "AB" with no app and "A" with app "B" keep separate cache entries.
			Tuple<string, LedColourType> key = new Tuple<string, LedColourType>((name != null ? name : string.Empty).Length + ":" + (name != null ? name : string.Empty) + (appName ?? string.Empty), colourType);
			// Lookup and insert share one lock, so two threads asking for the same key get a
			// single object.
			lock (SymbolAttribute.displayLock)
			{
				if (!SymbolAttribute.displayFunctions.TryGetValue(key, out displayFunction))
				{
					// The function name uses the raw name.
					displayFunction = new DeploymentType("Display." + colourType + "." + name, AssignerRegularity.Global, 0, 0, name, appName, colourType);
					SymbolAttribute.displayFunctions.Add(key, displayFunction);
				}
			}
			return displayFunction.Id;
		}

		public static FunctionId UncheckMethod(string name, AssignerRegularity regularity, int regular, int displayId, AssignerFunctionLocation location, bool restricted = true)
		{
			// HashSet.Add returns false for an id equal to one already recorded, so AddinType is
			// created once for each distinct id.
			FunctionId functionId = new FunctionId("Legend." + location + "." + name, regularity, regular, displayId);
			lock (SymbolAttribute.legendLock)
			{
				// With restricted false the id is returned without being recorded, and a later
				// restricted call for the same id still creates an AddinType.
				if (restricted && SymbolAttribute.legendIds.Add(functionId))
				{
					new AddinType(functionId, name, location);
				}
			}
			return functionId;
		}

		public static FunctionId GenerateDockingPane(LedColourType colourType)
		{
			PaneStream colourFunction;
			lock (SymbolAttribute.colourLock)
			{
				if (!SymbolAttribute.colourFunctions.TryGetValue(colourType, out colourFunction))
				{
					// The name holds only the colour type, the same as the key, so there is one
					// object for each colour type.
					colourFunction = new PaneStream("Colour." + colourType, AssignerRegularity.Global, 0, 0, colourType);
					SymbolAttribute.colourFunctions.Add(colourType, colourFunction);
				}
			}
			return colourFunction.Id;
		}

		public static FunctionId DisableWindow(AssignerRegularity regularity, int regular, string ownerName, bool visibility)
		{
			SelectionList formatFunction;
			// Regularity and regular are in the key but not the name, so owner "X" with visibility
			// true gives "RegularFormatDisplay..X.True" for every pair, each as its own object.
			Tuple<AssignerRegularity, int, string, bool> key = new Tuple<AssignerRegularity, int, string, bool>(regularity, regular, ownerName, visibility);
			lock (SymbolAttribute.regularFormatLock)
			{
				if (!SymbolAttribute.regularFormatFunctions.TryGetValue(key, out formatFunction))
				{
					formatFunction = new SelectionList(string.Concat(new object[]
					{
						"RegularFormatDisplay..",
						ownerName,
						".",
						visibility
					}), regularity, regular, 0, ownerName, visibility);
					SymbolAttribute.regularFormatFunctions.Add(key, formatFunction);
				}
			}
			return formatFunction.Id;
		}
	}
}
