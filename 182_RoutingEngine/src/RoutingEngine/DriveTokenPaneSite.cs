using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Represents an observation set.
  /// </summary>
  /// <typeparam name="TObservation">
  /// The <see cref="Type"/> of observations in that set.
  /// </typeparam>
  /// <typeparam name="TPosterior">
  /// The <see cref="Type"/> of posteriors in that set.
  /// </typeparam>
	public class DriveTokenPaneSite<TObservation, TPosterior>
    where TObservation : MemoryPaneSite
    where TPosterior : MemoryPaneSite
  {
    private IEnumerable<TObservation> _FocusRequests;
    private IEnumerable<TPosterior> _Queries;

    /// <summary>
    /// Gets or sets the observation set.
    /// </summary>
		public IEnumerable<TObservation> DisconnectBookmark
    {
      get { return _FocusRequests; }
      // The sequence is copied into an array, so a lazy query is evaluated once here and later
      // changes to the source are not seen. Null is kept as null.
      set { _FocusRequests = value == null ? null : value.ToArray (); }
    }
    /// <summary>
    /// Gets or sets the posterior set.
    /// </summary>
    public IEnumerable<TPosterior> ExtractToolbar
    {
      get { return _Queries; }
      // Same as above: the posterior sequence is copied into an array and null is kept.
      set { _Queries = value == null ? null : value.ToArray (); }
    }
    
  }
}
