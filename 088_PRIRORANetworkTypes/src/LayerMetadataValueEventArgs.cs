/*
 * Event-argument wrappers for layer data. One carries a list of layer metadata, one a layer's name
 * and position index, and one a container of three integer lists naming tiles to delete by layer,
 * bank and path. The metadata and tile-delete wrappers report CanBeConsideredImmutable as false,
 * and both expose content that can be changed in place: the list returned by Metdata and the
 * settable container. Layer position args compare by name and index.
 */
#region

using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;

#endregion

namespace PRIRORA.NetworkTypes
{
  /// <summary>
  /// Event args containing layer metadata or a list of layer metadata.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class LayerMetadataValueEventArgs : ValueEventArgs
  {
    #region Constructors

    /// <summary>
    ///   Constructor
    /// </summary>
    public LayerMetadataValueEventArgs()
    {
      // Starting with an empty list means Metdata is not null after default construction.
      m_metadata = new List<LayerMetadata>();
    }

    public LayerMetadataValueEventArgs(IEnumerable<LayerMetadata> metadata)
    {
      // Copies the sequence into a new list, so later changes to the caller's collection don't
      // reach these args; a null sequence makes the List constructor throw ArgumentNullException.
      m_metadata = new List<LayerMetadata>(metadata);
    }

    #endregion

    #region Properties

    public override bool CanBeConsideredImmutable
    {
      get { return false; }
    }

    [DataMember, ProtoMember(1)]
    private List<LayerMetadata> m_metadata;

    /// <summary>
    /// Returns the internal list itself, so callers that add or remove items change the content of
    /// these event args.
    /// </summary>
    public List<LayerMetadata> Metdata
    {
      get { return m_metadata; }
    }

    #endregion
  }

  [DataContract]
  [ProtoContract]
  public class LayerPositionValueEventArgs : ValueEventArgs
  {
    public LayerPositionValueEventArgs()
    {
    }

    public LayerPositionValueEventArgs(string layerName, int layerIndex)
    {
      LayerName = layerName;
      LayerIndex = layerIndex;
    }

    #region Properties

    [DataMember, ProtoMember(1)]
    public string LayerName { get; set; }

    [DataMember, ProtoMember(2)]
    public int LayerIndex { get; set; }

    #endregion

    #region Methods

    public override string ToString()
    {
      return base.ToString() + " " + LayerName + " " + LayerIndex.ToString();
    }

    public override string ToDisplayString()
    {
      // Writes the name and index separated by a space, for example "Main 3".
      return string.Format("{0} {1}", LayerName, LayerIndex);
    }

    public bool Equals(LayerPositionValueEventArgs other)
    {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // An exact type match is required, so a derived instance never compares equal.
      if (other.GetType() != GetType())
        return false;
      // The static string.Equals handles null names: two null names are equal, and a null name
      // never equals a non-null one.
      return string.Equals(LayerName, other.LayerName)
             && LayerIndex == other.LayerIndex;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as LayerPositionValueEventArgs);
    }

    public override int GetHashCode()
    {
      // A null name contributes 0, so the hash is then just LayerIndex.
      return (LayerName == null ? 0 : LayerName.GetHashCode())
             ^ LayerIndex;
    }
    #endregion
  }

  /// <summary>
  ///   Wrapper class for NetworkTypes.TileDeleteContainer
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class TileDeleteContainerValueEventArgs : ValueEventArgs
  {
    #region Fields

    /// <summary>
    /// The container is serialised through this private field; the property below only forwards to
    /// it.
    /// </summary>
    [DataMember, ProtoMember(1)]
    private TileDeleteContainer m_tileDeleteContainer;
    #endregion

    #region Constructors

    public TileDeleteContainerValueEventArgs(TileDeleteContainer tileDeleteContainer)
    {
      m_tileDeleteContainer = tileDeleteContainer;
    }

    /// <summary>
    /// Leaves the container null until the property or the serialiser sets it.
    /// </summary>
    public TileDeleteContainerValueEventArgs()
    {
    }

    #endregion

    #region Properties

    public override bool CanBeConsideredImmutable
    {
      get { return false; }
    }

    public TileDeleteContainer TileDeleteContainer
    {
      get { return m_tileDeleteContainer; }
      set { m_tileDeleteContainer = value; }
    }

    #endregion
  }

  /// <summary>
  ///   Container set of regular arrays for use with DeleteTiles messages
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class TileDeleteContainer
  {
    #region Fields

    [DataMember, ProtoMember(1)]
    private List<int> m_layerRegulars;

    [DataMember, ProtoMember(2)]
    private List<int> m_bankRegulars;

    [DataMember, ProtoMember(3)]
    private List<int> m_pathRegulars;

    #endregion

    #region Constructors

    /// <summary>
    /// All three lists are stored by reference, not copied.
    /// </summary>
    public TileDeleteContainer(
      List<int> layerRegulars,
      List<int> bankRegulars,
      List<int> pathRegulars)
    {
      m_layerRegulars = layerRegulars;
      m_bankRegulars = bankRegulars;
      m_pathRegulars = pathRegulars;
    }

    /// <summary>
    /// Gives all three lists empty initial values, so callers can add to them without a null check.
    /// </summary>
    public TileDeleteContainer()
    {
      m_layerRegulars = new List<int>();
      m_bankRegulars = new List<int>();
      m_pathRegulars = new List<int>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The setter replaces the whole list rather than its contents.
    /// </summary>
    public List<int> LayerRegulars
    {
      get { return m_layerRegulars; }
      set { m_layerRegulars = value; }
    }

    public List<int> BankRegulars
    {
      get { return m_bankRegulars; }
      set { m_bankRegulars = value; }
    }

    public List<int> PathRegulars
    {
      get { return m_pathRegulars; }
      set { m_pathRegulars = value; }
    }

    #endregion
  }
}
