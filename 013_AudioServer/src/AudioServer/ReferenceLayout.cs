using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ ReferenceLayout
	/// <summary>
	/// Settings for a function that ramps PFL level and trims.
	/// </summary>
	internal class ReferenceLayout : RealGenericFunction
	{ // {{{ ...

		/// <summary>
		/// Source of the range and current value; this object mirrors it both ways.
		/// </summary>
		private readonly ActivatorService parentManagerAndreasonCount;

		/// <summary>
		/// Create an instance.
		/// </summary>
		public ReferenceLayout(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ActivatorService activeNames, double colorEnabled, string[] reasonInstance) : base(new RealValueEventArgs(colorEnabled), activeNames.ConnectAddin, activeNames.SelectOptions, double.NaN, double.NaN, false)
		{
			parentManagerAndreasonCount = activeNames;
			// Names are passed in, so one class serves the level and each trim.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, reasonInstance, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
				new NoGenericGrouping(this));
		}

		/// <summary>
		/// The GUI needs update due to a hardware change callback.
		/// </summary>
		/// <remarks>Changes to the PFL level or trims are sent to the hardware by the control LinkGroup in <see cref="ActivatorService"/></remarks>
		protected override void UpdateHardware()
		{

		}

		/// <summary>
		/// Update the page in response to a change in the associated objects.
		/// </summary>
		public void InsertStub()
		{
			// Pulls the service value into this object as a group operation, without user origin.
			SetValue(parentManagerAndreasonCount.CurrentRealValue, false, FunctionNewValueOrigin.Unknown);
		}

		/// <summary>
		/// Send values in all objects in the group to hardware and update GUI.
		/// </summary>
		public void UncheckProcess()
		{
			// Pushes this value back to the service, which sends it to hardware for the whole
			// group.
			parentManagerAndreasonCount.SetValue(CurrentRealValue, false, FunctionNewValueOrigin.Unknown);
		}
	} // }}}
} // }}}
