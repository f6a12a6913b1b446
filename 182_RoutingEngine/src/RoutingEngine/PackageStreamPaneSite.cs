using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Represents a processor that does not expose its registries.
	/// </summary>
	/// <typeparam name="TObservation">
	/// The <see cref="Type"/> of observations handled by this processor.
	/// </typeparam>
	/// <typeparam name="TPosterior">
	/// The <see cref="Type"/> of posteriors handled by this processor.
	/// </typeparam>
	internal abstract class PackageStreamPaneSite<TObservation, TPosterior> : StoreSitePaneSite<TObservation, TPosterior>
    where TObservation : class, MemoryPaneSite
    where TPosterior : class, MemoryPaneSite
	{

		#region Constructor
		
    /// <summary>
    /// Initializes a new instance of the <see cref="PackageStreamPaneSite{TObservation,TPosterior}"/> class.
    /// </summary>
    /// <param name="ioPipeSignalHandler">
    /// The signal handler of this processor.
    /// </param>
    protected PackageStreamPaneSite (Signals ioPipeSignalHandler) : base(ioPipeSignalHandler) { }
    
    #endregion

		/// <summary>
		/// Not supported by this processor.
		/// </summary>
    public override DriveCollectionPaneSite<TObservation> RebuildStore
		{
			// Throws on every read, so generic code over StoreSitePaneSite must not assume the
			// registries can be reached.
			get { throw new NotSupportedException(); }
		}
    /// <summary>
    /// Not supported by this processor.
    /// </summary>
    public override DriveCollectionPaneSite<TPosterior> AttachAssistant
    {
      // Throws on every read, the same as RebuildStore.
      get { throw new NotSupportedException (); }
    }
		
	}
}
