namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Abstract engine for simulation usage, implements <see cref="RoutableEngineServerLayout{TRoutable, TArgs}"/>, <see cref="WritableEngineServerLayout{TRoutable, TArgs}"/> 
	/// and <see cref="SimulableEngineServerLayout{TRoutable, TArgs}"/> for use with the <see cref="PRIRORASimulator{TRoutable, TArguments}"/>. Contains abstract
	/// methods that must be defined in a concrete engine and overridable ones that may be customized as well.
	/// </summary>
	internal abstract class DomainResolverServerLayout : ViewServiceServerLayout
	{
		/// <summary>
		/// Host the engine belongs to.
		/// </summary>
		public abstract PRIRORA.SolraLor.HostID SearchPartition
		{
			// Each concrete engine supplies its own host.
			get;
		}
		/// <summary>
		/// Processing procedure received message routable.
		/// </summary>
		/// <param name="routable">Routable.</param>
		/// <returns>Result. <see cref="RoutableEngineResult.Ok"/></returns>
		public PRIRORA.RoutingEngine.Result DeployIcon(PRIRORA.RoutingEngine.Route routable)
		{
			// Messages are always accepted; this engine never processes them or reports a failure.
			return PRIRORA.RoutingEngine.Result.Ok;
		}
		/// <summary>
		/// Prologue method for SimulableEngineServerLayout
		/// <see cref="SimulableEngineServerLayout{TRoutable, TArgs}.Init"/>.
		/// </summary>
		/// <param name="routable">Routable.</param>
		/// <returns>Result. <see cref="RoutableEngineResult.Ok"/></returns>
		public PRIRORA.RoutingEngine.Result PrintStub(PRIRORA.RoutingEngine.Route routable)
		{
			// Nothing has to be prepared, so the prologue always succeeds.
			return PRIRORA.RoutingEngine.Result.Ok;
		}

		/// <summary>
		/// Epilogue method for SimulableEngineServerLayout
		/// <see cref="SimulableEngineServerLayout{TRoutable, TArgs}.DeInit"/>.
		/// </summary>
		/// <param name="routable">Any routable.</param>
		/// <returns>Result. <see cref="RoutableEngineResult.Ok"/></returns>
		public PRIRORA.RoutingEngine.Result DisconnectAspect(PRIRORA.RoutingEngine.Route routable)
		{
			// Nothing has to be released, so the epilogue always succeeds.
			return PRIRORA.RoutingEngine.Result.Ok;
		}
	}
}
