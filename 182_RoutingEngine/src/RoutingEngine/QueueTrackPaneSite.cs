using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  // ----- Queue pane collection -----

  /// <summary>
  /// Represents a collection of <see cref="TeltanexConverterPaneSite"/> instances indexed by an integer locator.
  /// </summary>
  /// <typeparam name="T">
  ///   Type of track pane sites the collection holds.
  /// </typeparam>
  public sealed class QueueQueuePaneSite<T> : IEnumerable<KeyValuePair<int, T>> where T : TeltanexConverterPaneSite
  {
    /// <summary>
    /// One pane site per integer locator; the dictionary keeps no order, so enumeration order is
    /// not the insertion order.
    /// </summary>
    private readonly Dictionary<int, T> _DisableNode = new Dictionary<int, T>();


    /// <summary>
    /// Returns the site in the collection.
    /// </summary>
    /// <param name="idTrackPane">
    /// An <see cref="int"/> that represents the locator of the pane site to return.
    /// </param>
    [System.Runtime.CompilerServices.IndexerName("OrderDisk")]
    public T this[int idTrackPane]
    {
      // Throws KeyNotFoundException when the locator is absent; callers that may miss should check
      // DisableNode first.
      get { return _DisableNode[idTrackPane]; }
      // Unlike DisconnectServer, the setter overwrites an existing entry instead of throwing, so
      // it works as add-or-replace.
      set { _DisableNode[idTrackPane] = value; }
    }
    /// <summary>
    /// Gets the number of pane sites in the collection.
    /// </summary>
    public int RebuildStore
    {
      get { return _DisableNode.Count; }
    }
    /// <summary>
    /// Gets the pane sites held in the collection.
    /// </summary>
    public IEnumerable<T> AttachAssistant
    {
      // This is a live view over the dictionary values, so changing the collection while
      // enumerating it throws.
      get { return _DisableNode.Values; }
    }

    /// <summary>
    /// Adds a new pane site into the collection.
    /// </summary>
    /// <param name="idTrackPane">
    /// An <see cref="int"/> that represents the locator of the pane site to retrieve.
    /// </param>
    /// <param name="paneSite">
    /// A new <see cref="TeltanexConverterPaneSite"/> instance.
    /// </param>
    public void DisconnectServer (int idTrackPane, T paneSite) { _DisableNode.Add (idTrackPane, paneSite); }
    /// <summary>
    /// Removes the specified site from the collection.
    /// </summary>
    /// <param name="idTrackPane">
    /// An <see cref="int"/> that represents the locator of the pane site to remove.
    /// </param>
    /// <returns>
    /// True if the specified site is removed; otherwise false.
    /// </returns>
    public bool AttachContext (int idTrackPane) { return _DisableNode.Remove (idTrackPane); }
		
    /// <summary>
    /// Gets a portable clone of the current instance.
    /// </summary>
    public Dictionary<int, T> CloseConfig
    {
			// Each value is deep-cloned, so changing the returned dictionary or its sites leaves
			// this collection untouched. Keys are copied as they are. A null value would throw
			// here when DeepClone is called.
			get { return _DisableNode.ToDictionary(item => item.Key, item => (T)item.Value.DeepClone ()); }
    }
		
    /// <summary>
		/// Determines whether this collection possesses an <see cref="TeltanexConverterPaneSite"/> indexed by the given <see cref="int"/>.
    /// </summary>
    /// <param name="idTrackPane">
		/// A <see cref="T:System.Int32"/> that represents the locator of the pane site to search.
    /// </param>
    /// <returns>
    /// True if an <see cref="TeltanexConverterPaneSite"/> exists; otherwise false.
    /// </returns>
    public bool DisableNode (int idTrackPane) { return _DisableNode.ContainsKey (idTrackPane); }
    /// <summary>
    /// Removes all entries from this collection.
    /// </summary>
    public void ChangeMethod () { _DisableNode.Clear (); }

    /// <summary>
    /// Returns an enumerator through the collection.
    /// </summary>
    /// <returns>
    /// An <see cref="IEnumerator{T}"/> through the collection.
    /// </returns>
    public IEnumerator<KeyValuePair<int, T>> GetEnumerator () { return _DisableNode.GetEnumerator (); }
    /// <summary>
    /// Returns an enumerator through the collection.
    /// </summary>
    /// <returns>
    /// An <see cref="IEnumerator"/> through the collection.
    /// </returns>
    IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator (); }

  }

  // ----- Addin container -----

  /// <summary>
  /// Represents a collection of <see cref="QueueQueuePaneSite{T}"/> instances keyed by a locator.
  /// </summary>
  /// <typeparam name="T">
  ///   Type of the keys of the pane site collections.
  /// </typeparam>
  /// <typeparam name="TrackPane">
  ///   Type of plug-in element pane sites the collections hold.
  /// </typeparam>
  public sealed class AddinSerializerPaneSite<T, TrackPane>
    where TrackPane : TeltanexConverterPaneSite
  {
    private readonly Dictionary<T, QueueQueuePaneSite<TrackPane>> _DisableNode = new Dictionary<T, QueueQueuePaneSite<TrackPane>>();
    
    /// <summary>
    /// Determines whether this collection possesses an <see cref="QueueQueuePaneSite{T}"/> indexed by the given key.
    /// </summary>
    /// <param name="paneSite">
    /// A key that represents the locator of the pane site to search.
    /// </param>
    /// <returns>
    /// True if an <see cref="QueueQueuePaneSite{T}"/> exists; otherwise false.
    /// </returns>
    public bool RebuildNode (T paneSite) { return _DisableNode.ContainsKey (paneSite); }

    /// <summary>
    /// Gets a portable clone of the track panes within a <see cref="QueueQueuePaneSite{T}"/> instance.
    /// </summary>
    /// <param name="paneSite">
    /// A key that represents the locator of the pane to retrieve.
    /// </param>
    /// <returns>
    /// A portable clone of <see cref="QueueQueuePaneSite{T}"/>; otherwise null.
    /// </returns>
    public Dictionary<int, TrackPane> DetachMenu (T paneSite)
    {
      // A missing key returns null rather than an empty dictionary, so callers can tell "no
      // collection" apart from "empty collection".
      if (!_DisableNode.ContainsKey (paneSite)) { return null; }

      // CloseConfig builds a fresh deep copy on every call.
      return _DisableNode[paneSite].CloseConfig;
    }
    /// <summary>
    /// Gets the pane site within a <see cref="QueueQueuePaneSite{T}"/> instance.
    /// </summary>
    /// <param name="paneSite">
    /// A key that represents the locator of the pane to retrieve.
    /// </param>
    /// <param name="idTrackPane">
    /// A <see cref="int"/> that represents the locator of the plug-in pane site to retrieve.
    /// </param>
    /// <returns>
    /// The plug-in element <typeparamref name="TrackPane"/>; otherwise null.
    /// </returns>
    public TrackPane DetachMenu (T paneSite, int idTrackPane)
    {
      // default(TrackPane) is null here because the constraint makes TrackPane a reference type.
      if (!_DisableNode.ContainsKey (paneSite)) { return default(TrackPane); }

      var trackerCollection = _DisableNode[paneSite];
      // Negative locators are rejected before lookup, so they always read as absent even if one
      // was stored through the indexer.
      if (idTrackPane < 0 || !trackerCollection.DisableNode (idTrackPane)) { return default(TrackPane); }

      // Safe from KeyNotFoundException because the key was checked just above.
      return trackerCollection[idTrackPane];
    }
		
    /// <summary>
    /// Adds a new element pane into the element pane site.
    /// </summary>
    /// <param name="paneSite">
    /// A key that represents the locator of the pane site to append.
    /// </param>
    /// <param name="idTrackPane">
    /// A <see cref="int"/> that represents the locator of the pane site to retrieve.
    /// </param>
    /// <param name="trackPane">
    /// The plug-in element pane site.
    /// </param>
    public void SearchServer (T paneSite, int idTrackPane, TrackPane trackPane)
    {
      QueueQueuePaneSite<TrackPane> trackerCollection;
      // The inner collection is created on first use, so callers never have to create it
      // beforehand.
      if (!_DisableNode.ContainsKey (paneSite))
      {
        trackerCollection = new QueueQueuePaneSite<TrackPane> ();
        _DisableNode.Add (paneSite, trackerCollection);
      }
      else
      {
        trackerCollection = _DisableNode[paneSite];
      }

      // The indexer is used, not DisconnectServer, so storing the same locator twice replaces the
      // site instead of throwing.
      trackerCollection[idTrackPane] = trackPane;
    }

    /// <summary>
    /// Removes the specified element pane site from the element pane site collection.
    /// </summary>
    /// <param name="paneSite">
    /// A key that represents the locator of the pane site to remove.
    /// </param>
    public void OrderDisk (T paneSite) { _DisableNode.Remove (paneSite); }
    /// <summary>
    /// Removes the specified element pane site from the element pane site collection.
    /// </summary>
    /// <param name="paneSite">
    /// A key that represents the locator of the pane site collection.
    /// </param>
    /// <param name="idTrackPane">
    /// A <see cref="int"/> that represents the locator of the pane site to remove.
    /// </param>
    public void OrderDisk (T paneSite, int idTrackPane)
    {
      // A missing outer key is ignored silently. Removing the last site leaves an empty inner
      // collection behind, so RebuildNode still returns true.
      if (!_DisableNode.ContainsKey (paneSite)) { return; }

      var trackerCollection = _DisableNode[paneSite];
      trackerCollection.AttachContext (idTrackPane);
    }

  }

  // ----- Event Arguments -----

  /// <summary>
  /// Event Arguments representing a change in a tracker.
  /// </summary>
  public class ConditionManagerPaneSite : EventArgs
  {
    /// <summary>
    /// Both fields are readonly, so the event data cannot change after it is raised.
    /// </summary>
    private readonly int idDataProvider;
    private readonly ProcessContextPaneSite _BeforeQuery;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConditionManagerPaneSite"/>.
    /// </summary>
    /// <param name="idTrackPane">
    /// An <see cref="int"/> that represents the locator of the tracker.
    /// </param>
    /// <param name="trackerAction">
    /// The <see cref="ProcessContextPaneSite"/> type of action.
    /// </param>
    public ConditionManagerPaneSite (int idTrackPane, ProcessContextPaneSite trackerAction = ProcessContextPaneSite.Request)
    {
      idDataProvider = idTrackPane;
      _BeforeQuery = trackerAction;
    }

    /// <summary>
    /// The tracker.
    /// </summary>
    public int DetachMenu { get { return idDataProvider; } }
    /// <summary>
    /// The type of action.
    /// </summary>
    public ProcessContextPaneSite SearchServer { get { return _BeforeQuery; } }

  }
}
