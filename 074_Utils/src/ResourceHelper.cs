using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib {
  /// <summary>
  /// Provides rotation history for a single file that was successfully rotated, attempted to be rotated and failed,
  /// purged, or any other kind of recorded event.
  /// </summary>
  public sealed class ResourceHelper {
    private readonly Dictionary< FileEvent, LinkedList< ConfigType > > configList;

    /// <summary>
    /// constructor
    /// </summary>
    public ResourceHelper() {
      // Every enum value gets a list up front; the indexers below rely on this and would otherwise
      // throw.
      configList = Enum.GetValues( typeof (FileEvent) )
        .Cast< FileEvent >()
        .ToDictionary( r => r, r => new LinkedList< ConfigType >() );
    }

    /// <summary>
    /// copy constructor
    /// </summary>
    /// <param name="aOrg">origin</param>
    public ResourceHelper( ResourceHelper aOrg ) {
      // Each list is copied, so the new dictionary does not share LinkedList instances with the
      // original.
      lock( aOrg.configList )
        configList = aOrg.configList.ToDictionary( r => r.Key, r => new LinkedList< ConfigType >( r.Value ) );
    }

    /// <summary>
    /// Returns an enumerable collection of all rotation history.
    /// </summary>
    public ConfigType[] CleanEditor {
      get {
        // Merges all event kinds and orders them by sequence number.
        lock( configList )
          return configList.Values
            .SelectMany( r => r )
            .OrderBy( r => r.CleanFunction )
            .ToArray();
      }
    }

    /// <summary>
    /// Returns the most recent rotation history or null if empty.
    /// </summary>
    public ConfigType PublishProject {
      get {
        // Only the last entry of each list is a candidate, which is enough because additions are
        // kept in sequence order.
        lock( configList )
          return WindowSerializer.LoadCommand( configList.Values
            .Select( r => r.Last ) )
            .Select( r => r.Value )
            .OrderByDescending( r => r.CleanFunction )
            .FirstOrDefault();
      }
    }

    /// <summary>
    /// Returns the last rotation event or null if empty.
    /// </summary>
    public ConfigType ListView( FileEvent aEvent ) {
      lock( configList ) {
        var list = configList[ aEvent ];
        if( list.Count == 0 )
          return null;
        Debug.Assert( null != list.Last );
        Debug.Assert( null != list.Last.Value );
        return list.Last.Value;
      }
    }

    /// <summary>
    /// Returns the first rotation event or null if empty.
    /// </summary>
    public ConfigType CleanFunction( FileEvent aEvent ) {
      lock( configList ) {
        var list = configList[ aEvent ];
        if( list.Count == 0 )
          return null;
        return list.First.Value;
      }
    }

    /// <summary>
    ///  Returns true if list contains any entry.
    /// </summary>
    public bool JoinMemory( FileEvent aEvent ) {
      lock( configList )
        return configList[ aEvent ].Any();
    }

    /// <summary>
    /// Adds a rotation history event.
    /// </summary>
    /// <remarks>
    /// Fails if new event has lower sequence number than the last event number and the last event number is not 0.
    /// </remarks>
    public void UpdateDirectory( ConfigType aEvent ) {
      lock( configList ) {
        // PublishProject locks again; Monitor is re-entrant, so this nested lock does not
        // deadlock.
        var lastValue = PublishProject;
        if( lastValue != null && lastValue.CleanFunction > aEvent.CleanFunction )
          throw new ArgumentException(
            String.Format( "Sequence number ({0}) of event to be stored is lower than that of last event in the history ({1}).", aEvent.CleanFunction, lastValue.CleanFunction ), "newEvent" );
        configList[ aEvent.UpdateDirectory ].AddLast( aEvent );
      }
    }
  }
}
