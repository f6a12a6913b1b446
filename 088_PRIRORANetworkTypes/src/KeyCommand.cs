/*
 * Describes keystrokes for network messages. HidKeyCommand holds a HID modifier set, a key code
 * and a delay. KeyCommand holds integer modifiers, separate Mac and PC scan codes and a delay.
 * KeyCommandValueEventArgs wraps an ordered list of HidKeyCommand, and ResetValueEventArgs carries
 * only a surface id. Both command classes serialise their private fields directly, so the public
 * properties stay read-only outside the class, and parameterless constructors exist for the
 * serialisers. Equality is by value, field by field, and the list wrapper compares its elements in
 * order.
 */
using System.Collections.Generic;
using System.Text;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
  [DataContract] [ProtoContract]
  public class HidKeyCommand
  {
    /// <summary>
    /// The field itself carries the serialisation attributes, and the protobuf tags 1 to 3 fix the
    /// wire layout, so renumbering them breaks messages already exchanged.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    private HidKeyboardModifierKeys m_modifiers;

    [DataMember]
    [ProtoMember(2)]
    private HidKeyboardKeyCode m_hidKeyCode;

    [DataMember]
    [ProtoMember(3)]
    private int m_msDelayBefore;

    public HidKeyboardModifierKeys Modifiers
    {
      get { return m_modifiers; }
      private set { m_modifiers = value; }
    }

    public HidKeyboardKeyCode HidKeyCode
    {
      get { return m_hidKeyCode; }
      private set { m_hidKeyCode = value; }
    }

    public int MsDelayBefore
    {
      get { return m_msDelayBefore; }
      private set { m_msDelayBefore = value; }
    }

    /// <summary>
    /// msDelayBefore defaults to 0 when a caller gives only the modifiers and key code.
    /// </summary>
    public HidKeyCommand(
      HidKeyboardModifierKeys modifiers,
      HidKeyboardKeyCode hidKeyCode,
      int msDelayBefore = 0)
    {
      Modifiers = modifiers;
      HidKeyCode = hidKeyCode;
      MsDelayBefore = msDelayBefore;
    }

    //Serialiser
    public HidKeyCommand()
    {
    }

    public HidKeyCommand(HidKeyCommand other)
    {
      HidKeyCode = other.HidKeyCode;
      Modifiers = other.Modifiers;
      MsDelayBefore = other.MsDelayBefore;
    }

    /// <summary>
    /// Two commands are equal only if modifiers, key code and delay all match; an identical
    /// reference short-circuits to true.
    /// </summary>
    public virtual bool Equals(HidKeyCommand other)
    {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      return Modifiers == other.Modifiers
             && HidKeyCode == other.HidKeyCode
             && MsDelayBefore == other.MsDelayBefore;
    }

    /// <summary>
    /// Combines the same three fields that Equals compares, so equal commands always give equal
    /// hashes.
    /// </summary>
    public override int GetHashCode()
    {
      return Modifiers.GetHashCode()
             ^ HidKeyCode.GetHashCode()
             ^ MsDelayBefore;
    }

    public override bool Equals(object obj)
    {
      // The as-cast lets derived instances through, and the comparison then uses the typed
      // overload.
      var other = obj as HidKeyCommand;
      if (other == null)
        return false;
      return Equals(other);
    }

    public override string ToString()
    {
      var sb = new StringBuilder();
      sb.Append("[HidKeyCode: ").Append(HidKeyCode).Append("]");
      sb.Append("[HidModifiers: ").Append(Modifiers).Append("]");
      sb.Append("[MsDelayBefore: ").Append(MsDelayBefore).Append("]");
      return sb.ToString();
    }
  }

  [DataContract] [ProtoContract]
  public class KeyCommand
  {
    /// <summary>
    /// A sentinel of -1 meaning no scan code. The constructors don't apply it themselves, so a
    /// default-constructed instance holds 0 in both scan codes, not -1.
    /// </summary>
    public const int NoScanCode = -1;

    [DataMember]
    [ProtoMember(1)]
    private int m_modifiers;

    [DataMember]
    [ProtoMember(2)]
    private int m_macScanCode;

    [DataMember]
    [ProtoMember(3)]
    private int m_pcScanCode;

    [DataMember]
    [ProtoMember(4)]
    private int m_msDelayBefore;

    public int Modifiers
    {
      get { return m_modifiers; }
      private set { m_modifiers = value; }
    }

    public int MacScanCode
    {
      get { return m_macScanCode; }
      private set { m_macScanCode = value; }
    }

    public int PcScanCode
    {
      get { return m_pcScanCode; }
      private set { m_pcScanCode = value; }
    }

    public int MsDelayBefore
    {
      get { return m_msDelayBefore; }
      private set { m_msDelayBefore = value; }
    }

    public KeyCommand(int modifiers, int macScanCode, int pcScanCode, int msDelayBefore)
    {
      Modifiers = modifiers;
      MacScanCode = macScanCode;
      PcScanCode = pcScanCode;
      MsDelayBefore = msDelayBefore;
    }

    //Serialiser
    public KeyCommand()
    {
    }

    /// <summary>
    /// Copies all four values, giving an independent command equal to other.
    /// </summary>
    public KeyCommand(KeyCommand other)
    {
      Modifiers = other.Modifiers;
      MacScanCode = other.MacScanCode;
      PcScanCode = other.PcScanCode;
      MsDelayBefore = other.MsDelayBefore;
    }

    /// <summary>
    /// Equal only when all four values match, including the delay.
    /// </summary>
    public virtual bool Equals(KeyCommand other)
    {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      return Modifiers == other.Modifiers
             && MacScanCode == other.MacScanCode
             && PcScanCode == other.PcScanCode
             && MsDelayBefore == other.MsDelayBefore;
    }

    /// <summary>
    /// XORs the same four values that Equals compares, so equal commands hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      return Modifiers.GetHashCode()
             ^ MacScanCode.GetHashCode()
             ^ PcScanCode.GetHashCode()
             ^ MsDelayBefore.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      var other = obj as KeyCommand;
      if (other == null)
        return false;
      return Equals(other);
    }

    public override string ToString()
    {
      var sb = new StringBuilder();
      sb.Append("[MacScanCode: ").Append(MacScanCode).Append("]");
      sb.Append("[PcScanCode: ").Append(PcScanCode).Append("]");
      sb.Append("[Modifiers: ").Append(Modifiers).Append("]");
      sb.Append("[MsDelayBefore: ").Append(MsDelayBefore).Append("]");
      return sb.ToString();
    }
  }

  [DataContract] [ProtoContract]
  public class KeyCommandValueEventArgs : ValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    public List<HidKeyCommand> HidKeyCommandArrayValue { get; private set; }

    public KeyCommandValueEventArgs()
    {
      HidKeyCommandArrayValue = new List<HidKeyCommand>();
    }

    /// <summary>
    /// Serialisers can leave the list null, for example when the member is absent, and
    /// DataContractSerializer does not run constructors. Replacing null with an empty list lets
    /// Equals and ToDisplayString iterate without a null check.
    /// </summary>
    [OnDeserialized]
    void OnDeserialised(StreamingContext context)
    {
      if (HidKeyCommandArrayValue == null) {
        HidKeyCommandArrayValue = new List<HidKeyCommand>();
      }
    }

    public KeyCommandValueEventArgs(List<HidKeyCommand> hidKeyCommandArrayValue)
    {
      // The caller's list is kept by reference, not copied.
      HidKeyCommandArrayValue = hidKeyCommandArrayValue;
    }

    public KeyCommandValueEventArgs(KeyCommandValueEventArgs e)
    {
      // Shares e's list instead of copying it, so adding to one list changes both event args.
      HidKeyCommandArrayValue = e.HidKeyCommandArrayValue;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as KeyCommandValueEventArgs);
    }

    protected bool Equals(KeyCommandValueEventArgs other)
    {
      if (other == null)
        return false;
      if (other == this)
        return true;
      // An exact type match is required, so a derived instance never equals a base instance with
      // the same list.
      if (other.GetType() != GetType())
        return false;
      if (other.HidKeyCommandArrayValue.Count != HidKeyCommandArrayValue.Count)
        return false;
      for (var i = 0; i < HidKeyCommandArrayValue.Count; i++) {
        // This two-argument call resolves to the static object.Equals: two nulls at the same index
        // count as equal, one null counts as unequal, and otherwise HidKeyCommand.Equals decides.
        if (!Equals(HidKeyCommandArrayValue[i], other.HidKeyCommandArrayValue[i]))
          return false;
      }

      return true;
    }

    public override string ToString()
    {
      // List<T>.ToString yields the list's type name, not its contents; ToDisplayString below
      // writes the elements out.
      return base.ToString() + " " + HidKeyCommandArrayValue?.ToString();
    }

    public override string ToDisplayString()
    {
      var sb = new StringBuilder();
      // Each command's ToString text is followed by a space, so the result ends with a trailing
      // space, and an empty list gives an empty string.
      foreach (var hidKeyCommand in HidKeyCommandArrayValue) {
        sb.Append(hidKeyCommand).Append(" ");
      }

      return sb.ToString();
    }

    public override int GetHashCode()
    {
      var hash = 0;
      if (HidKeyCommandArrayValue != null) {
        foreach (var hidKeyCommandArrayValue in HidKeyCommandArrayValue) {
          // The hash depends on element order: an empty or null list gives 0, one element gives
          // its own hash h1, and two give (h1*397)^h2, with multiplication wrapping in an
          // unchecked context.
          hash = (hash*397) ^ hidKeyCommandArrayValue.GetHashCode();
        }
      }

      return hash;
    }
  }

  [DataContract] [ProtoContract]
  public class ResetValueEventArgs : ValueEventArgs
  {
    public ResetValueEventArgs()
    {
    }

    /// <summary>
    /// Sets only the inherited SurfaceId.
    /// </summary>
    public ResetValueEventArgs(short surfaceId)
    {
      SurfaceId = surfaceId;
    }
  }
}
