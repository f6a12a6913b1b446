/*
 * Presents a pair's source-enable and lock-status booleans as one RensaviaInputPairSettings
 * object, backed by two bool editors keyed by the private enum. FormatProject creates the card's
 * two memory symbols once, registers them with the card, then builds one instance per
 * VectorDictionary. Each instance subscribes to both editors and, on a change, hands ListControl a
 * settings object carrying only the changed field.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
	internal class FunctionToken : EditorSettings<RensaviaInputPairSettings>
	{
		private readonly Dictionary<BitmapScope, ServerEditor> managerPosition;

		private FunctionToken(int queryID, VectorDictionary activeFont, Dictionary<BitmapScope, ServerEditor> sessionCache)
		: base(queryID, activeFont, sessionCache.Values.ToArray())
		{
			managerPosition = sessionCache;
			OpenMemory();
		}

		internal OptionsSite<bool> ProcessGroup
		{
			get
			{
				return managerPosition[BitmapScope.SrcEnable] as OptionsSite<bool>;
			}
		}

		internal OptionsSite<bool> FreePackage
		{
			get
			{
				return managerPosition[BitmapScope.LockStatus] as OptionsSite<bool>;
			}
		}

		public override RensaviaInputPairSettings RemoveActivator
		{
			get
			{
				// After disposal, reads give null; otherwise each call builds a new snapshot of
				// both editors' formatted values.
				if (Disposed)
					return null;
				return new RensaviaInputPairSettings
				{
					SrcEnabled = ProcessGroup.FormattedValue,
					LockStatus = FreePackage.FormattedValue
				};
			}
		}

		private void OpenMemory()
		{
			ProcessGroup.ValueUpdated += SearchMethod;
			FreePackage.ValueUpdated += UpdateTeltanex;
		}

		public override bool IncreaseVector(RensaviaInputPairSettings queryID)
		{
			if (Disposed)
				return false;
			if (queryID == null)
				return false;
			// Only SrcEnabled is applied; a set LockStatus field is ignored, and the call still
			// returns true.
			if (queryID.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
				ProcessGroup.RequestSet(queryID.SrcEnabled);
			return true;
		}

		private static Dictionary<BitmapScope, SymbolToken> CleanClient(FileType queryID)
		{
			// Both symbols are named after their enum member. The flag pairs differ: true/false
			// for source enable and false/true for lock status.
			return new Dictionary<BitmapScope, SymbolToken>
			{ { BitmapScope.SrcEnable, queryID.HideClient(BitmapScope.SrcEnable.ToString(), BitmapHelper.cancelList, true, false) }, { BitmapScope.LockStatus, queryID.HideClient(BitmapScope.LockStatus.ToString(), BitmapHelper.cancelCount, false, true) } };
		}

		internal static FunctionToken[] FormatProject(FileType queryID, VectorDictionary[] activeFont)
		{
			var symbols = new DirectoryEventArgs();
			symbols.queryID = CleanClient(queryID);
			queryID.EditActivator(symbols.queryID.Values);
			// Select's indexed overload passes each VectorDictionary with its position, which
			// becomes the pair's index; all pairs from one call share the same symbol dictionary.
			return activeFont.Select(symbols.AttachFile).ToArray();
		}

		private void SearchMethod(object queryID, ParameterValueEventArgs<bool> activeFont)
		{
			var rensaviaInputPairSettings = new RensaviaInputPairSettings();
			rensaviaInputPairSettings.SrcEnabled = activeFont.Value;
			ListControl(rensaviaInputPairSettings);
		}

		private void UpdateTeltanex(object queryID, ParameterValueEventArgs<bool> activeFont)
		{
			var rensaviaInputPairSettings = new RensaviaInputPairSettings();
			rensaviaInputPairSettings.LockStatus = activeFont.Value;
			ListControl(rensaviaInputPairSettings);
		}

		private enum BitmapScope
		{
			SrcEnable,
			LockStatus
		}

		private sealed class DirectoryEventArgs
		{
			public Dictionary<BitmapScope, SymbolToken> queryID;

			internal FunctionToken AttachFile(VectorDictionary queryID, int activeFont)
			{
				return new FunctionToken(activeFont, queryID, StreamStream.DeployCommand(this.queryID, activeFont));
			}
		}
	}
}
