using System;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Abstract engine for real-time usage, implements <see cref="RoutableEngineServerLayout{TRoutable, TArgs}"/>, <see cref="WritableEngineServerLayout{TRoutable, TArgs}"/> 
	/// and <see cref="SimulableEngineServerLayout{TRoutable, TArgs}"/> for use with the <see cref="OfflineSimulatorServerLayout{TRoutable, TArguments}"/>. Contains abstract
	/// methods that must be defined in a concrete engine and overridable ones that may be customized as well.
	/// </summary>
	internal abstract class ConditionLoaderServerLayout : TemplateListServerLayout
	{
		/// <summary>
		/// Contract received message routable for derivatives.
		/// </summary>
		public abstract VectorProviderServerLayout ExitActivator
		{
			// Each concrete engine supplies its own value.
			get;
		}
		/// <summary>
		/// Trace sources to use for logging.
		/// </summary>
		/// <exception cref="NotSupportedException">The getter is not supported by this engine as it depends on the
		/// real-time clock.</exception>
		public PRIRORA.Severity.SeverityTraceSource nextPropStore
		{
			// Every getter below always throws, so callers must not read these members from this
			// engine.
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// The clock the engine uses for simulation.
		/// </summary>
		/// <exception cref="NotSupportedException">The getter is not supported by this engine as it depends on the
		/// real-time clock.</exception>
		public ServerFactoryServerLayout QuoteReference
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// <see cref="ProtocolListenerServerLayout{TRoutable}.EndpointAddr"/>
		/// </summary>
		/// <exception cref="NotSupportedException">The getter is not supported by this engine as it depends on the
		/// real-time clock.</exception>
		public PRIRORA.SolraLor.NetManager UncheckMethod
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// <see cref="ProtocolListenerServerLayout{TRoutable}.ForwardingSink"/> implementation.
		/// </summary>
		/// <exception cref="NotSupportedException">The getter is not supported by this engine as it depends on the
		/// real-time clock.</exception>
		public ReferenceConverterServerLayout GenerateDockingPane
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// <see cref="ProtocolListenerServerLayout{TRoutable}.ForwardingInbound"/>.
		/// </summary>
		/// <exception cref="NotSupportedException">The getter is not supported by this engine as it depends on the
		/// real-time clock.</exception>
		public CommandConverterServerLayout DisableWindow
		{
			get { throw new NotSupportedException(); }
		}
	}
}
