/*
 * Holds one bank's settings and a record of one swap. A bank's settings are its number, name,
 * colour, its list of regular/regularity pairs and whether its label sits on the tile. The bank
 * settings serialise under both data-contract and protobuf attributes, while SwapMetaData uses
 * only data-contract attributes. IsEmpty reports whether a bank has anything assigned.
 * ResetUserEditableData and CopyUserEditableData overwrite name, colour and the list slots in
 * place, and never change how many slots Regulars holds.
 */
#region

using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;

#endregion

namespace PRIRORA.NetworkTypes
{
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")]
  [ProtoContract]
  public class BankMetadata
  {
    #region Properties

    /// <summary>
    /// The serialised element is named BankNumber while the property is BankRegular, so renaming
    /// the property leaves the contract alone but changing Name does not.
    /// </summary>
    [DataMember(Name = "BankNumber")]
    [ProtoMember(1)]
    public int BankRegular { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public string BankName { get; set; }

    [DataMember]
    [ProtoMember(3)]
    public LedColourType BankColour { get; set; }

    [DataMember]
    [ProtoMember(4)]
    public List<RegularAndRegularity> Regulars { get; set; }

    /// <summary>
    ///   Bank labels can be either on the OLED tiles, or displayed as a label next to the OLEDS in MEV.
    /// </summary>
    [DataMember]
    [ProtoMember(5)]
    public bool BankOnTile { get; set; }

    public bool IsEmpty
    {
      get {
        // A null list counts as empty, and so does an empty list, because All returns true when
        // there are no elements; one entry with any other regularity makes the bank non-empty.
        return Regulars == null
                 ? true
                 : Regulars.All(regular => regular.Regularity == AssignerRegularity.NotSet);
      }
    }

    #endregion

    public void ResetUserEditableData(LedColourType defaultBankColour)
    {
      BankColour = defaultBankColour;
      BankName = string.Empty;
      // Regulars must be non-null here; each existing slot is set to NotSet, and the count stays
      // the same.
      for (var regularIndex = 0; regularIndex < Regulars.Count; regularIndex++)
        Regulars[regularIndex] = RegularAndRegularity.NotSet;
    }

    public void CopyUserEditableData(BankMetadata bankMetadata)
    {
      BankColour = bankMetadata.BankColour;
      BankName = bankMetadata.BankName;
      // The loop runs over this bank's slot count, not the source's: if this bank has 4 slots and
      // the source 2, slots 0 and 1 are copied and slots 2 and 3 become NotSet, while extra source
      // slots are dropped.
      for (var regularIndex = 0; regularIndex < Regulars.Count; regularIndex++)
      {
        if (regularIndex < bankMetadata.Regulars.Count)
          Regulars[regularIndex] = bankMetadata.Regulars[regularIndex];
        else
          Regulars[regularIndex] = RegularAndRegularity.NotSet;
      }
    }
  }

  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")]
  public class SwapMetaData
  {
    [DataMember]
    public bool IsSwapped { get; set; }

    [DataMember]
    public string SwappedLayerId { get; set; }

    /// <summary>
    /// Serialised as SwappedBankIndex, the same renaming pattern as OriginalBankIndex below.
    /// </summary>
    [DataMember(Name = "SwappedBankIndex")]
    public int SwappedBankRegular { get; set; }

    [DataMember]
    public string OriginalLayerId { get; set; }

    [DataMember(Name = "OriginalBankIndex")]
    public int OriginalBankRegular { get; set; }

    /// <summary>
    /// Returns every field to its default: not swapped, null layer ids, bank regulars 0.
    /// </summary>
    public void ClearMetaData()
    {
      IsSwapped = false;
      SwappedLayerId = null;
      SwappedBankRegular = 0;
      OriginalLayerId = null;
      OriginalBankRegular = 0;
    }

    /// <summary>
    /// Copies all five fields from source, overwriting any earlier swap record.
    /// </summary>
    public void SetMetadata(SwapMetaData source)
    {
      OriginalBankRegular = source.OriginalBankRegular;
      OriginalLayerId = source.OriginalLayerId;
      SwappedBankRegular = source.SwappedBankRegular;
      SwappedLayerId = source.SwappedLayerId;
      IsSwapped = source.IsSwapped;
    }
  }
}
