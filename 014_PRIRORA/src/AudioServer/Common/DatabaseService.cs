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
	internal abstract class DatabaseService : RealGenericFunction, IPanningGenericFunction
	{
		protected readonly PanGenericFunctionHelper FunctionHelper;

		/// <summary>
		/// Snap and purge default to NaN, passed through unchanged to the real-valued base.
		/// </summary>
		protected DatabaseService(PanSection panSection, PanParameter panParameter, RealValueEventArgs defaultValue,
			double minimum, double maximum, double snap = double.NaN, double purge = double.NaN)
			: base(defaultValue, minimum, maximum, snap, purge, false)
		{
			// Created after the base constructor, so the range and default are in place before the
			// helper sees this function.
			FunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
		}

		//
		// IPanningGenericFunction
		//
		GenericFunction IPanningGenericFunction.AsGenericFunction => this;

		/// <summary>
		/// Public here, unlike the boolean variant, so callers can reach the helper without the
		/// interface.
		/// </summary>
		public PanGenericFunctionHelper PanFunctionHelper => FunctionHelper;

		/// <summary>
		/// Only traces and delegates; the helper applies the current real value to the panner.
		/// </summary>
		protected override void UpdateHardware()
		{
			PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose, 0,
				"PanningRealGenericFunction {0}: Update Hardware called with value {1}",
				PanFunctionHelper.PanParameter, CurrentRealValue);

			PanFunctionHelper.HandleUpdateHardware();
		}

		/// <summary>
		/// Routes the explicit interface call to a virtual method so derived classes can react to
		/// enable changes.
		/// </summary>
		void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
		{
			UpdateOnEnableChanged(enabled);
		}

		protected virtual void UpdateOnEnableChanged(bool enabled)
		{
			/* intentionally left empty */
		}
	}
}
