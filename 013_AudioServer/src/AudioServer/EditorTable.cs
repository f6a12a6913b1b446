/*
 * A real-valued knob function with a default of 250.0, shown as a time with the release legends.
 * It uses offset snapshot storage and no grouping. Hardware updates call ExitPackage on the
 * supplied package object.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class EditorTable : RealGenericFunction
	{
		#region Public Fields

		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(250.0);

		#endregion Public Fields

		#region Private Fields

		private readonly MethodQueue.PackageEventArgs currentPath;

		#endregion Private Fields

		#region Public Constructors

		public EditorTable(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MethodQueue.PackageEventArgs activeNames, AutoSection colorEnabled) : base(windowCount, 10.0, 1200.0)
		{
			// Asserted because UpdateHardware calls this object without a check.
			PriroraAssert.Assert (activeNames != null);
			this.currentPath = activeNames;

			// Same arrangement as BitmapAttribute, apart from the default, the base arguments, the
			// legends and the method called on update.
			this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsTime, StandardLegends.DynReleaseLegends, this), new OffsetRealSnapshotStorageGenericStorage(this, colorEnabled), new NoGenericGrouping(this));
		}

		#endregion Public Constructors

		protected override void UpdateHardware()
		{
			this.currentPath.ExitPackage();
		}
	}
}
