/*
 * Defines two immutable generic pairs and a one-method interface. Each pair stores two values set
 * once in its constructor, exposes them through read-only properties, and has value semantics:
 * ToString prints both named values, Equals compares both fields with the default equality
 * comparers, and GetHashCode folds both field hashes into one number. Because Equals and
 * GetHashCode are overridden together and agree, the pairs can serve as dictionary keys or set
 * members. ViewConverter maps a string to a SsdmFunctionGroupId, the alias for
 * PRIRORA.NetworkTypes.FunctionGroupId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

using SsdmFunctionGroupId = PRIRORA.NetworkTypes.FunctionGroupId;
  
namespace PRIRORA.AssignerGroups
{
  /// <summary>
  /// Pairs a control value with a function value; being sealed, the as cast in Equals succeeds only
  /// for this exact constructed type.
  /// </summary>
  internal sealed class ServerSet<T0, T1>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 nextPropStore;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 syncObjectCache;

    [DebuggerHidden]
    public ServerSet(T0 nextPropStore, T1 syncObjectCache)
    {
      this.nextPropStore = nextPropStore;
      this.syncObjectCache = syncObjectCache;
    }

    public T0 controlId
    {
      get
      {
        return nextPropStore;
      }
    }

    public T1 functionId
    {
      get
      {
        return syncObjectCache;
      }
    }

    [DebuggerHidden]
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("{ controlId = ");
      // Casting to object selects the Append(object) overload, so a null field appends nothing
      // instead of throwing.
      stringBuilder.Append((object) nextPropStore);
      stringBuilder.Append(", functionId = ");
      stringBuilder.Append((object) syncObjectCache);
      stringBuilder.Append(" }");
      return stringBuilder.ToString();
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
      ServerSet<T0, T1> serverSet = value as ServerSet<T0, T1>;
      
      // False for null or any other type; the default comparers accept null fields, so two pairs
      // holding nulls compare equal.
      return serverSet != null && EqualityComparer<T0>.Default.Equals(nextPropStore, serverSet.nextPropStore) && EqualityComparer<T1>.Default.Equals(syncObjectCache, serverSet.syncObjectCache);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
      int num = 718283840;
      // Multiplying the running value before adding each field hash makes order matter, so swapped
      // values usually hash differently; in an unchecked context overflow simply wraps.
      num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(nextPropStore);
      num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(syncObjectCache);
      return num;
    }
  }

  /// <summary>
  /// Same shape and equality rules as ServerSet, but with a different hash seed, pairing a
  /// contained control group with a contained function group.
  /// </summary>
  internal sealed class BookmarkTable<T0, T1>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 nextPropStore;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 syncObjectCache;

    [DebuggerHidden]
    public BookmarkTable(T0 nextPropStore, T1 syncObjectCache)
    {
      this.nextPropStore = nextPropStore;
      this.syncObjectCache = syncObjectCache;
    }

    public T0 containedControlGroup
    {
      get
      {
        return nextPropStore;
      }
    }

    public T1 containedFunctionGroup
    {
      get
      {
        return syncObjectCache;
      }
    }

    [DebuggerHidden]
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("{ containedControlGroup = ");
      stringBuilder.Append((object) nextPropStore);
      stringBuilder.Append(", containedFunctionGroup = ");
      stringBuilder.Append((object) syncObjectCache);
      stringBuilder.Append(" }");
      return stringBuilder.ToString();
    }

    [DebuggerHidden]
    public override bool Equals(object value)
    {
      BookmarkTable<T0, T1> bookmarkTable = value as BookmarkTable<T0, T1>;
      
      return bookmarkTable != null && EqualityComparer<T0>.Default.Equals(nextPropStore, bookmarkTable.nextPropStore) && EqualityComparer<T1>.Default.Equals(syncObjectCache, bookmarkTable.syncObjectCache);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
      int num = 281256221;
      num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(nextPropStore);
      num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(syncObjectCache);
      return num;
    }
  }
  
  public interface ViewConverter
  {
    /// <summary>
    /// Takes a string and yields a SsdmFunctionGroupId; no rule for null or unmatched input is set
    /// by this declaration.
    /// </summary>
    SsdmFunctionGroupId DeployIcon(string nextPropStore);
  }
}
