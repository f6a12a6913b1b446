namespace PRIRORA.RoutingEngine
{
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Connections;
	using PRIRORA.RoutingEngine.Streaming;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Context object containing information that allows for selecting or allocating resources
	/// for a route.
	/// </summary>
	internal sealed class PaneEditorGroupAttribute : DisposableObject
	{
		/// <summary>
		/// Backing field for property <see cref="Context"/>.
		/// </summary>
		private IStreamingContext context;

		/// <summary>
		/// Backing field for property <see cref="StreamedSignalSpecifier"/>.
		/// </summary>
		private ISpecifiesStreamedSignal allocator;

		/// <summary>
		/// Initializes a new instance of the <see cref="PaneEditorGroupAttribute"/> class.
		/// </summary>
		/// <param name="context">The streaming context.</param>
		/// <param name="allocator">The streaming resource allocator to use, or <see langword="null"/>.</param>
		public PaneEditorGroupAttribute(
			IStreamingContext context,
			ISpecifiesStreamedSignal allocator)
		{
			this.Context = context;
			// A null allocator is accepted and means resource allocation is not supported.
			this.StreamedSignalSpecifier = allocator;
		}

		/// <summary>
		/// Gets the streaming context.
		/// </summary>
		public IStreamingContext Context
		{
			get
			{
				return context;
			}

			// Public setters let callers swap the context or allocator after construction;
			// disposal sets both to null.
			set
			{
				context = value;
			}
		}

		/// <summary>
		/// Gets the streaming resource allocator, or <see langword="null"/> when allocating resources
		/// is not supported.
		/// </summary>
		public ISpecifiesStreamedSignal StreamedSignalSpecifier
		{
			get
			{
				return allocator;
			}

			set
			{
				allocator = value;
			}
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
					// Releases references only; neither object is disposed, since this class does
					// not own them.
					Context = null;
					StreamedSignalSpecifier = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
