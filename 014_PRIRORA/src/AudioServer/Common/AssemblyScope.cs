using System.Diagnostics;

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
	/// <summary>
	/// This class encapsulates the library features to achieve panning using the XyPanner.
	///
	/// It requires a <see cref="PanGenericFunctionHelper"/> object to perform the panning.
	/// It is passed in the form of its interface <see cref="IPanningGenericFunction"/>.
	/// </summary>
	/// <remarks>
	/// The constructor fills up the hosting <see cref="PanGenericFunctionHelper"/> object.
	/// </remarks>
	internal abstract class AssemblyScope : BoolGenericFunction, IPanningGenericFunction
	{
		/// <summary>
		/// Shared with derived classes and exposed through the interface, so one helper serves both
		/// paths.
		/// </summary>
		protected readonly PanGenericFunctionHelper PanFunctionHelper;

		//
		// Constructor
		//
		protected AssemblyScope(PanSection panSection, PanParameter panParameter, BoolValueEventArgs defaultValue)
			: base(defaultValue, false)
		{
			// The helper receives this instance while the base constructor has already run, so it
			// can query the function but derived fields are not yet set.
			PanFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
		}

		//
		// IPanningGenericFunction
		//
		GenericFunction IPanningGenericFunction.AsGenericFunction => this;

		PanGenericFunctionHelper IPanningGenericFunction.PanFunctionHelper => PanFunctionHelper;

		/// <summary>
		/// Only traces and delegates; the helper decides how the boolean value reaches the panner.
		/// </summary>
		protected override void UpdateHardware()
		{
			PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose, 0,
				"PanningBoolGenericFunction {0}: Update Hardware called with value {1}",
				PanFunctionHelper.PanParameter, CurrentBoolValue);

			PanFunctionHelper.HandleUpdateHardware();
		}

		/// <summary>
		/// Boolean pan functions ignore enable changes; only real-valued ones get a virtual hook.
		/// </summary>
		void IPanningGenericFunction.UpdateOnEnableChanged(bool e)
		{
			// Method intentionally left empty.
		}
	}
}
