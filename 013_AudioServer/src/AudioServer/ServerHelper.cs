/*
 * Acts as an enum assigner for FormatMonitoringMuteSoloMode that lets the base class compute the
 * new value. When the base does not ignore the action, it also queues that value on the attached
 * MemoryService.
 */
#region Using Directives

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using System.Xml.XPath;

#endregion // Using Directives


namespace AudioServer
{
	internal class ServerHelper : EnumGenericAssignerFunction<FormatMonitoringMuteSoloMode>
	{
		#region Constructor
		public ServerHelper(string name, AssignerRegularity regularity,
			int regular, int index, string[] activeNames, MemoryService genericFunction)
			: base(name, regularity,
			regular, index, activeNames, genericFunction, DisplayAs.DisplayAsEnum)
		{
		}
		#endregion // Constructors
		/// <summary>
		/// The cast yields null when the generic function is not a MemoryService, and in that case
		/// nothing is queued.
		/// </summary>
		MemoryService MemoryFunction { get { return GenericFunction as MemoryService; } }
		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
			ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			ValueEventArgs value = base.AssignerAction(
				currentDisplayValue, currentUngroupedValue, linkedRawInputVal,
				out ignoreAction);
			// Ignored actions still return the base value, but it is not queued.
			if (!ignoreAction && MemoryFunction != null)
			{
				MemoryFunction.JoinQueue(value);
			}
			return value;
		}
	}
}
