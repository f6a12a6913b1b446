namespace PRIRORA.RoutingEngine
{
	using PRIRORA.SolraLor;
	using PRIRORA.RoutingEngine.Streaming;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// The common base class of <see cref="LineTypeGroupAttribute"/> and
	/// <see cref="WindowFactoryGroupAttribute"/>.
	/// </summary>
	/// <remarks>
	/// This type holds code and state that are used by both derived types.
	/// </remarks>
	internal abstract class RegistryTreeGroupAttribute : DisposableObject
	{
		/// <summary>
		/// The result of the last performed operation.
		/// </summary>
		private Result result;

		/// <summary>
		/// Backing field for property <see cref="StreamingContext"/>.
		/// </summary>
		private IStreamingContext context;

		/// <summary>
		/// Backing field for property <see cref="SignalSpecifier"/>.
		/// </summary>
		private ISpecifiesStreamedSignal allocator;

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistryTreeGroupAttribute"/> class.
		/// </summary>
		/// <param name="context">
		/// The streaming context.
		/// </param>
		/// <param name="allocator">
		/// The allocator.
		/// </param>
		protected RegistryTreeGroupAttribute(IStreamingContext context, ISpecifiesStreamedSignal allocator)
		{
			// Both values go through private setters, so derived classes can read them but never
			// replace them.
			this.StreamingContext = context;
			this.SignalSpecifier = allocator;
		}

		/// <summary>
		/// Gets the <see cref="Result"/> from the last operation.
		/// </summary>
		public Result Result
		{
			get
			{
				return result;
			}

			protected set
			{
				result = value;
			}
		}

		/// <summary>
		/// Gets the streaming context.
		/// </summary>
		protected IStreamingContext StreamingContext
		{
			get
			{
				return context;
			}

			private set
			{
				context = value;
			}
		}

		/// <summary>
		/// Gets the streaming resource allocator.
		/// </summary>
		protected ISpecifiesStreamedSignal SignalSpecifier
		{
			get
			{
				return allocator;
			}

			private set
			{
				allocator = value;
			}
		}

		/// <summary>
		/// Gets the identifier of the local node.
		/// </summary>
		protected HostID ListFunctionAndAttachConnection
		{
			get
			{
				// Resolves through the context on each call, so it fails once the context has been
				// cleared by disposal.
				return StreamingContext.NetManager.LocalId;
			}
		}

		/// <summary>
		/// Gets the identifier the streaming node having a given identifier.
		/// </summary>
		/// <param name="id">
		/// The host identifier of the streaming node.
		/// </param>
		/// <returns>
		/// The streaming node on success, otherwise <see langword="null"/>.
		/// </returns>
		protected StreamingNode SortActionAndAttachConnection(HostID id)
		{
			// Returns null for hosts unknown to the registry; callers map that to UnknownNode.
			return StreamingContext.Nodes.Get(id);
		}

		/// <summary>
		/// When overridden in a derived class, disposes of or finalizes managed or unmanaged resources.
		/// </summary>
		/// <param name="canDisposeManagedResources">
		/// Indicates whether to dispose of or finalize managed resources in addition to unmanaged ones.
		/// </param>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					// Cleared only on managed disposal; derived classes clear their own fields
					// before reaching here.
					StreamingContext = null;
					SignalSpecifier = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
