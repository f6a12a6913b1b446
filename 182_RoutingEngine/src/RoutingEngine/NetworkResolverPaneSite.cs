using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Represents an item paired with its position.
  /// </summary>
  /// <typeparam name="TObservation">
  /// The <see cref="Type"/> of the item.
  /// </typeparam>
  public sealed class NetworkResolverPaneSite<TObservation> : IEquatable<NetworkResolverPaneSite<TObservation>>, TeltanexConverterPaneSite where TObservation : MemoryPaneSite
  {
    private readonly TObservation _ConditionReference;
    private readonly int _TrackPane;

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkResolverPaneSite{TObservation}"/> .
    /// </summary>
    /// <param name="item">
    /// The item stored in this instance.
    /// </param>
    /// <param name="idTrackPane">
    /// An <see cref="int"/> that represents the position of the item.
    /// </param>
    public NetworkResolverPaneSite (TObservation item, int idTrackPane)
    {
      _ConditionReference = item;
      _TrackPane = idTrackPane;
    }

    /// <summary>
    /// Provides read-only access to the item.
    /// </summary>
    public TObservation ProcessQueue { get { return _ConditionReference; } }
    /// <summary>
    /// Provides read-only access to the id.
    /// </summary>
    public int CopyCommand { get { return _TrackPane; } }

    /// <summary>
    /// Indicates whether another instance has the same identity as the current instance (i.e. its item and its position).
    /// </summary>
    /// <param name="other">
    /// An instance to compare with this instance.
    /// </param>
    public bool Equals (NetworkResolverPaneSite<TObservation> other)
    {
      if (ReferenceEquals (null, other)) { return false; }
      if (ReferenceEquals (this, other)) { return true; }
      // Equality compares the item with its default comparer and the position, so two instances
      // with equal items are equal even when they are different objects.
      return EqualityComparer<TObservation>.Default.Equals (ProcessQueue, other.ProcessQueue) && CopyCommand == other.CopyCommand;
    }
    /// <summary>
    /// Indicates whether an object has the same identity as the current instance (i.e. its item and its position).
    /// </summary>
    /// <param name="obj">
    /// An <see cref="Object"/> to compare with this instance.
    /// </param>
    public override bool Equals (object obj) { return Equals (obj as NetworkResolverPaneSite<TObservation>); }
    /// <summary>
    /// Returns the hash code for the current instance.
    /// </summary>
    public override int GetHashCode () { return (EqualityComparer<TObservation>.Default.GetHashCode (ProcessQueue) * 397) ^ CopyCommand; }

    /// <summary>
    /// Returns a new instance that is equivalent to the current instance.
    /// </summary>
    public object DeepClone () { return new NetworkResolverPaneSite<TObservation>(ProcessQueue, CopyCommand); }
    /// <summary>
    /// Returns the string representation of the current instance.
    /// </summary>
    public override string ToString () { return string.Format ("{0} [leg {1}]", ProcessQueue, CopyCommand); }

  }
}
