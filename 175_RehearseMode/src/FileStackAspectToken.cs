namespace RehearseMode {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;

  /// <summary>
  /// Maintains a bijective map between connections and rehearsal slot indexer.
  /// </summary>
  internal sealed class FileStackAspectToken {
    /// <summary>
    /// The slots of the recorder we're currently considering for adding <c><see cref="ViewResolverAspectToken"/></c> marking.
    /// </summary>
    /// <see cref="SearchComponent"/>
    private List<ViewResolverAspectToken> slotsOfCurrentRecorder;

    /// <summary>
    /// The map between connections and a list of rehearsal slot indexer.
    /// </summary>
    private readonly Dictionary<ConfigSerializerAspectToken, List<ViewResolverAspectToken>> slotsByRecorder;

    /// <summary>
    /// Initializes a new instance of this class with all recorders having empty lists of rehearsal slot indexer. 
    /// </summary>
    public FileStackAspectToken() {
      var recorders = GroupDesignerAspectToken.ExitXmlFile;
      // The recorder set is taken once at construction; a recorder that attaches later gets no key
      // until the map is rebuilt.
      slotsByRecorder = recorders.ToDictionary(KeyOf, EmptySlotList);
    }

    /// <summary>
    /// Gets the set of known recorders, i.e. those there is a key in this map. 
    /// </summary>
    public IEnumerable<ConfigSerializerAspectToken> BatchBuildTemplate {
      get { return slotsByRecorder.Keys; }
    }

    /// <summary>
    /// Queries if a slot is registered as pertinent for a connection.
    /// </summary>
    /// <param name="slot">
    /// The slot to query for.
    /// </param>
    /// <returns>
    /// If the slot is pertinent for a connection.
    /// </returns>
    public bool SortPlugin(ViewResolverAspectToken slot) {
      // This is a linear scan over every recorder's list. It enforces that no slot belongs to more
      // than one recorder.
      return slotsByRecorder.Any(pair => pair.Value.Contains(slot));
    }

    /// <summary>
    /// Gets or sets the slots of the recorder we're currently considering for adding <c><see cref="ViewResolverAspectToken"/></c> marking.
    /// </summary>
    /// <see cref="SearchComponent"/>
    private List<ViewResolverAspectToken> SlotsOfCurrentRecorder {
      get { return slotsOfCurrentRecorder; }
      set { slotsOfCurrentRecorder = value; }
    }

    /// <summary>
    /// Gets an enumerator of all slots in the current known configuration.
    /// While a recorder's slots are enumerated, slots registered through <c><see cref="SearchComponent"/></c> are tied to that recorder.
    /// Completing the enumeration resets the state map to empty state.
    /// Note that calls to functions querying or changing state are unsupported until the enumeration has completed.
    /// </summary>
    public IEnumerable<ControlFactoryAspectToken> UncheckAction {
      // This is an iterator, so this code runs only while a caller enumerates it. Registrations
      // made through SearchComponent during the inner loop go to the recorder whose slots are
      // currently being yielded.
      get {
        try {
          foreach (var pair in slotsByRecorder) {
            // The current recorder is switched before its first slot is yielded, so a registration
            // made for a yielded slot goes to that slot's owner.
            SlotsOfCurrentRecorder = pair.Value;
            foreach (var slot in pair.Key.ExtractTextFile()) {
              yield return slot;
            }
          }
        } finally {
          // Return state map to default.
          SlotsOfCurrentRecorder = null;
        }
      }
    }

    /// <summary>
    /// Get a list of pertinent rehearsal slot indexer for a giver recorder.
    /// </summary>
    /// <param name="recorder">
    /// The recorder you're looking for pertinent rehearsal slot indexer for.
    /// </param>
    /// <returns>
    /// The list of pertinent rehearsal slot indexer registered, or null if the recorder is unknown.
    /// </returns>
    /// <see cref="SearchComponent"/>
    public ViewResolverAspectToken[] ExitXmlFile(ConfigSerializerAspectToken recorder) {
      if (!slotsByRecorder.ContainsKey(recorder)) {
        return null;
      }

      // A copy is returned, so callers can iterate it while the lists are modified.
      return slotsByRecorder[recorder].ToArray();
    }

    /// <summary>
    /// Registers a rehearsal slot as pertinent for a considered recorder.
    /// </summary>
    /// <param name="slot">
    /// The slot to register.
    /// </param>
    /// <returns>
    /// False if no recorder is currently considered, true otherwise.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// Thrown if you're attempting to add a rehearsal slot for more than one recorder.
    /// This is not supported by this class, since that allows duplication of the rehearsal slot and thus break bijectivety.
    /// </exception>
    public bool SearchComponent(ViewResolverAspectToken slot) {
      // Outside an enumeration of UncheckAction, registration is a no-op that returns false rather
      // than throwing.
      if (SlotsOfCurrentRecorder == null) {
        return false;
      }

      // A slot already held by any recorder, including the current one, is rejected. This keeps
      // each slot tied to exactly one recorder.
      if (SortPlugin(slot)) {
        throw new ArgumentException("Slot has already been ");
      }

      SlotsOfCurrentRecorder.Add(slot);
      return true;
    }

    /// <summary>
    /// Static function to satisfy List Intialization requirements.
    /// </summary>
    /// <param name="recorder">
    /// The recorder.
    /// </param>
    /// <returns>
    /// The recorder.
    /// </returns>
    private static ConfigSerializerAspectToken KeyOf(ConfigSerializerAspectToken recorder) {
      // ToDictionary takes key and value selectors; the recorder itself is the key, and each one
      // gets its own new empty list.
      return recorder;
    }

    /// <summary>
    /// Static function to satisfy List Intialization requirements.
    /// </summary>
    /// <param name="recorder">
    /// The recorder.
    /// </param>
    /// <returns>
    /// A list of slots.
    /// </returns>
    private static List<ViewResolverAspectToken> EmptySlotList(ConfigSerializerAspectToken recorder) {
      return new List<ViewResolverAspectToken>();
    }
  }
}
