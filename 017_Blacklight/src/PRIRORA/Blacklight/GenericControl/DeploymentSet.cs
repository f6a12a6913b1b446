/*
 * Holds one port driver for a per-port controller, and in InitControl creates the UDE functions
 * and the redundancy reporter bound to that driver. Every function id comes from one id builder
 * made from the same driver, which subclasses reach through FunctionIdBuilder. The
 * broadcast-family option decides whether the error state reporter exists and whether the signal
 * lock and redundancy functions are created. Subclasses call base.InitControl first, then do their
 * own setup, then call HandleInitControlComplete on the driver.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.GenericControl
{
	/// <summary>
	/// Base class for UDE this control's %Functions and %Reports over the network.
	/// </summary>
	internal abstract class DeploymentSet : Controller
	{
		#region Construction

		protected DeploymentSet(BlacklightPortDriver blacklightPortDriver)
		{
			// Every member of this class reads the driver, so it must be non-null from
			// construction on.
			PriroraAssert.Assert(blacklightPortDriver != null);

			m_blacklightPortDriver = blacklightPortDriver;

			// The builder is tied to this driver, so ids built with the same name on different
			// ports come from different builders.
			m_functionIdBuilder = new BlacklightPortFunctionIdBuilder(m_blacklightPortDriver);
			
			// The option is read once here; when it is false the reporter field stays null for the
			// controller's whole life.
			if (Options.Options.IsBroadcastFamily)
			{
				m_errorStateReporter = new BlacklightPortErrorStateReporter(m_blacklightPortDriver);
			}
		}

		#endregion

		#region Properties

		public BlacklightPortDriver BlacklightPortDriver
		{
			get
			{
				PriroraAssert.Assert(m_blacklightPortDriver != null);
				return m_blacklightPortDriver;
			}
		}

		/// <summary>
		/// Returns null unless the broadcast-family option was set at construction, so callers must
		/// check before use.
		/// </summary>
		public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
		{
			get
			{
				return m_errorStateReporter;
			}
		}

		#endregion

		#region <<<new>>> Stuff

		/// <summary>
		/// Function Id builder.
		/// </summary>
		protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
		{
			get
			{
				return m_functionIdBuilder;
			}
		}

		#endregion

		#region Controller

		/// <summary>
		///     <see cref="PRIRORA.BulkIO.GenericControl.Controller.InitControl"/>
		/// </summary>
		public override void InitControl()
		{
			base.InitControl();

			// The created functions are not stored in this class; each gets an id built from a
			// fixed name for this port.
			new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), m_blacklightPortDriver);
			new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), m_blacklightPortDriver);

			// The same option is read again here, so construction and InitControl both depend on
			// it.
			if (Options.Options.IsBroadcastFamily)
			{
				new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), m_blacklightPortDriver);
				new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), m_blacklightPortDriver);
			}

			// Unlike the two functions above, the redundancy reporter is created whatever the
			// option says.
			new RedundancyReporter(m_blacklightPortDriver);
		}

		#endregion


		#region Private Members

		private readonly BlacklightPortDriver m_blacklightPortDriver;
		private readonly BlacklightPortErrorStateReporter m_errorStateReporter;
		private readonly BlacklightPortFunctionIdBuilder m_functionIdBuilder;

		#endregion
	}
}
