/*
 * A real-valued knob function with a default of 1.0, shown as a time with the attack legends. It
 * uses offset snapshot storage and no grouping. Each hardware update is forwarded to ListMemory on
 * the package object passed to the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class BitmapAttribute: RealGenericFunction
	{
		#region Public Fields

		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(1.0);

		#endregion Public Fields

		#region Private Fields

		private readonly MethodQueue.PackageEventArgs currentPath;

		#endregion Private Fields

		#region Public Constructors

		public BitmapAttribute(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MethodQueue.PackageEventArgs activeNames, AutoSection colorEnabled): base(windowCount, 0.3, 100.0)
		{
			// Asserted here because UpdateHardware calls this object without any check.
			PriroraAssert.Assert(activeNames != null);
			currentPath = activeNames;

			// The assigner, storage and grouping functions are all created with this instance as
			// their owner.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsTime, StandardLegends.DynAttackLegends, this), new OffsetRealSnapshotStorageGenericStorage(this, colorEnabled), new NoGenericGrouping(this));
		}

		#endregion Public Constructors

		protected override void UpdateHardware()
		{
			currentPath.ListMemory();
		}
	}
}
