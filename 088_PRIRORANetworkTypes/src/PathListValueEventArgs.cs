/*
 * Carries lists of paths, where each path is a PathId pair of regularity and regular.
 * PathListValueEventArgs carries the list itself. ActionPathListValueEventArgs is registered as
 * protobuf subtype 100 and adds a Replace, Add or Remove action. PathDisplayNumMapValueEventArgs
 * carries integer display numbers: it copies its input, gives each clone its own copy, and lets -1
 * entries repeat when checking for duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ProtoBuf;

using PRIRORA.UtilsLib;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
  [DataContract]
  [ProtoContract]
  [ProtoInclude(100, typeof(ActionPathListValueEventArgs))]
  public class PathListValueEventArgs : ValueEventArgs
  {
    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the PathListValueEventArgs class.
    /// </summary>
    public PathListValueEventArgs()
    {
      m_pathIds = new List<PathId>();
    }

    public PathListValueEventArgs( List<PathId> pathIds )
    {
      // The caller's list is kept by reference, not copied.
      m_pathIds = pathIds;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Both properties return the same underlying list; PathIdsAsList is the way to change it, and
    /// any change shows through PathIds as well.
    /// </summary>
    public IReadOnlyList<PathId> PathIds { get { return m_pathIds; } }
    public List<PathId> PathIdsAsList { get { return m_pathIds; } }
    #endregion

    #region Methods

    public override string ToString()
    {
      return base.ToString() + " " + m_pathIds.AsString(delimiter: " ");
    }

    #endregion

    #region Fields

    [DataMember, ProtoMember( 1 )]
    readonly List<PathId> m_pathIds;

    #endregion

    [DataContract]
    [ProtoContract]
    public struct PathId : IEquatable<PathId>
    {
      #region Public Properties

      public AssignerRegularity Regularity { get { return m_regularity; } }
      public int Regular { get { return m_regular; } }

      #endregion

      /// <summary>
      /// default(PathId) holds the enum's zero value and regular 0.
      /// </summary>
      public PathId( AssignerRegularity regularity, int regular )
      {
        m_regularity = regularity;
        m_regular = regular;
      }

      #region Properties

      [DataMember, ProtoMember( 1 )]
      readonly AssignerRegularity m_regularity;
      [DataMember, ProtoMember( 2 )]
      readonly int m_regular;

      
      #endregion

      #region Overrides of object
      public override bool Equals( object obj )
      {
        if( obj == null )
          return false;
        // Only a boxed PathId can match; any other type, including null, gives false before the
        // unboxing cast.
        if( obj.GetType() != GetType() )
          return false;
        return Equals((PathId)obj);
      }

      public bool Equals( PathId other )
      {
        return Regularity == other.Regularity && Regular == other.Regular;
      }

      public override int GetHashCode()
      {
          // Only the constant 17*31 is inside unchecked, and it folds to 527. For a regularity
          // hash of 2 and a regular of 5, the result is (527+2)*31+5 = 16404.
          return (unchecked(17 * 31) + Regularity.GetHashCode()) * 31 + Regular.GetHashCode();
      }

      public static bool operator ==( PathId left, PathId right )
      {
        // == and != use Equals(PathId), so they compare by value and don't box.
        return left.Equals(right);
      }

      public static bool operator !=( PathId left, PathId right )
      {
        return !(left == right);
      }

      public override string ToString()
      {
        return m_regularity.ToString() + " " + m_regular.ToString();
      }

      #endregion   
    }

  }
  [DataContract]
  [ProtoContract]
  public class ActionPathListValueEventArgs : PathListValueEventArgs
  {
    public enum ValueAction
    {
      Replace,
      Add,
      Remove,
    };

    /// <summary>
    /// This tag 1 belongs to the derived type's own nested message, so it does not clash with the
    /// base class's tag 1.
    /// </summary>
    [DataMember, ProtoMember( 1 )]
    readonly ValueAction m_pathAction;

    public ValueAction PathAction { get { return m_pathAction; } }

    public ActionPathListValueEventArgs( ValueAction pathAction, List<PathId> pathIds )
      : base( pathIds )
    {
      m_pathAction = pathAction;
    }

    /// <summary>
    /// A default instance is a Replace action with an empty list.
    /// </summary>
    public ActionPathListValueEventArgs()
      : this( ValueAction.Replace, new List<PathId>() )
    {
    }

    public override string ToString()
    {
      return base.ToString() + " " + m_pathAction.ToString();
    }
  }
  /// <summary>
  ///   DataContract wrapper for a list of integer display numbers.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class PathDisplayNumMapValueEventArgs : ValueEventArgs
  {
    [DataMember, ProtoMember( 1 )]
    List<int> m_displayNumbers;

    public IReadOnlyList<int> DisplayNumMap { get { return m_displayNumbers; } }

    public PathDisplayNumMapValueEventArgs( List<int> displayNumbers )
    {
      PRIRORA.UtilsLib.PriroraAssert.Assert( displayNumbers != null );
      // The list is copied, so later changes made by the caller don't reach these args.
      m_displayNumbers = new List<int>( displayNumbers );
    }

    /// <summary>
    /// Checks for duplicate entries in a display number map that are not -1.
    /// </summary>
    /// <returns><c>true</c> if the map contains duplicates which are not -1; otherwise, <c>false</c>.</returns>
    /// <param name="displayNumbers">Display numbers.</param>
    public static bool MapContainsDuplicates(IReadOnlyList<int> displayNumbers)
    {
      // Counts the entries other than -1 and compares that with how many distinct ones there are.
      // For [3,-1,3,-1,5], 3 entries against 2 distinct values gives true. For [-1,-1,2], 1
      // against 1 gives false, and an empty map gives false.
      return displayNumbers.Count(curNum => curNum != -1) != displayNumbers.Where(curNum => curNum != -1).Distinct().Count();
    }

    public PathDisplayNumMapValueEventArgs()
    {
      m_displayNumbers = new List<int>();
    }

    public override object Clone()
    {
      var clone = (PathDisplayNumMapValueEventArgs)base.Clone();
      // Whatever base.Clone returns is given its own copy of the list, so changing the clone's
      // numbers leaves the original untouched.
      clone.m_displayNumbers = new List<int>( m_displayNumbers );
      return clone;
    }

    public override string ToString()
    {
      var stringBuilder = new StringBuilder( base.ToString() );
      foreach( var displayNumber in m_displayNumbers )
      {
        stringBuilder.Append( " " + displayNumber.ToString() );
      }
      return stringBuilder.ToString();
    }

    public bool Equals( PathDisplayNumMapValueEventArgs other )
    {
      if( other == null )
        return false;
      if( other == this )
        return true;
      if( other.GetType() != GetType() )
        return false;
      // SequenceEqual is order-sensitive, so [1,2] and [2,1] are not equal.
      return m_displayNumbers.SequenceEqual( other.m_displayNumbers );
    }

    public override bool Equals( object obj )
    {
      return Equals( obj as PathDisplayNumMapValueEventArgs );
    }

    public override int GetHashCode()
    {
      var hash = 0;
      foreach( var val in m_displayNumbers )
      {
        // The hash depends on order: [1,2] gives 0*17+1 = 1, then 1*17+2 = 19, and an empty map
        // hashes to 0.
        hash *= 17;
        hash += val.GetHashCode();
      }
      return hash;
    }
  }
}
