using System;
using System.Collections.Generic;


namespace PRIRORA.ProjectLib
{
  /// <summary>
  /// Central store for all types of project callback
  /// </summary>
  public class ProjectCallbacks
  {
    public ProjectCallbacks()
    {
      // Every CallbackOpType value gets an empty list up front. Because of this, TryGetValue below
      // succeeds for any defined enum value.
      foreach (CallbackOpType opType in Enum.GetValues(typeof(CallbackOpType)))
      {
        mProjectCallbackLists.Add( opType, new List<IProjectCallback>());  // pre-populate the dictionary with an empty list for each CallbackOpType
      }
    }

    /// <summary>
    /// Add a callback of a given type to the store (only once)
    /// </summary>
    /// <param name="type">The 'operation' type we are interested in (e.g., ready to save)</param>
    /// <param name="newCallback">The contract we must adhere to</param>
    public void AddCallback(CallbackOpType type, IProjectCallback newCallback)
    {
      lock (mDictionaryLock)
      {
        if ( mProjectCallbackLists.TryGetValue( type, out var list))
        {
          // Adding the same callback object twice leaves one entry, so it is not called twice.
          if (!list.Contains(newCallback))
            list.Add(newCallback);
        }
      }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate it while other threads add
    /// callbacks. Returns null only for a value that is not a defined CallbackOpType.
    /// </summary>
    internal List<IProjectCallback> GetCallbacks(CallbackOpType opType)
    {
      lock (mDictionaryLock)
      {
        return mProjectCallbackLists.TryGetValue( opType, out var callbackList) ? new List<IProjectCallback>( callbackList) : null;
      }
    }

    readonly object mDictionaryLock = new object ();
    readonly Dictionary<CallbackOpType, List<IProjectCallback>> mProjectCallbackLists = new Dictionary<CallbackOpType, List<IProjectCallback>>();
  }
}
