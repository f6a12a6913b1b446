/*
 * A switch assigner that can intercept an On press before the base handling runs. When the options
 * report Solo from BatchBuildClient and zero from SearchSymbol, it calls SaveComponent with this
 * assigner's Index and passes Off on instead. Every other input reaches the base action unchanged.
 */
using System;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	internal sealed class SelectionSet : SwitchGenericAssignerFunction
	{
		private readonly ProjectOptions monitoring;

		public SelectionSet(string name, AssignerRegularity regularity, int group, int index,
			string[] legends, GenericFunction function, ProjectOptions options)
			: base(name, regularity, group, index, legends, function)
		{
			monitoring = options;
		}

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
			out bool ignoreAction)
		{
			// All four tests must hold; a null or non-switch raw value fails the type check, so
			// the cast that follows it is never null.
			if (monitoring.BatchBuildClient() == FormatMonitoringMuteSoloMode.Solo && monitoring.SearchSymbol() == 0 && linkedRawInputVal is SwitchValueEventArgs &&
							(linkedRawInputVal as SwitchValueEventArgs).SwitchValue == SwitchEventType.On)
			{
				monitoring.SaveComponent(Index);
				// Example: in Solo with SearchSymbol at 0, pressing On for index 2 calls
				// SaveComponent(2), and the base then sees Off.
				linkedRawInputVal = SwitchValueEventArgs.Off;
			}

			return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
		}
	}
}
