using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Represents the base of a processor that holds a signal handler and exposes registries of observations and posteriors.
  /// </summary>
  /// <typeparam name="TObservation">
  /// The <see cref="Type"/> of observations handled by this processor.
  /// </typeparam>
	/// <typeparam name="TPosterior">
	/// The <see cref="Type"/> of posteriors handled by this processor.
	/// </typeparam>
  public abstract class StoreSitePaneSite<TObservation, TPosterior>
    where TObservation : class, MemoryPaneSite
    where TPosterior : class, MemoryPaneSite
  {
    /// <summary>
    /// Set once in the constructor and may be null; nothing here checks it.
    /// </summary>
    private readonly Signals ioPipeSignalHandler;
		
    /// <summary>
    /// Gets the registry of observations.
    /// </summary>
		public abstract DriveCollectionPaneSite<TObservation> RebuildStore
		{
			get;
		}
    /// <summary>
		/// Gets the registry of posteriors.
    /// </summary>
		public abstract DriveCollectionPaneSite<TPosterior> AttachAssistant
		{
			get;
		}

    #region Constructor

    /// <summary>
    /// Initializes the <see cref="StoreSitePaneSite{T1,T2}"/> .
    /// </summary>
		/// <param name="ioPipeSignalHandler">
		/// A <see cref="Signals"/> that represents the signal handling functionality.
		/// </param>
		protected StoreSitePaneSite(Signals ioPipeSignalHandler)
		{
			// The handler is stored as given, without any null check.
			this.ioPipeSignalHandler = ioPipeSignalHandler;
		}

    #endregion

    /// <summary>
		/// Gets the signal handler.
		/// </summary>
		public Signals AttachContext
    {
      get { return ioPipeSignalHandler; }
    }
  }
}
