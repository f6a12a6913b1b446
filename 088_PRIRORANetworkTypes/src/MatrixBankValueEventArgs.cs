/*
 * Value args for matrix routing. One names a bank view by matrix number, first input number and
 * first layer index. One describes a crosspoint that links an input to an output regular of a
 * given regularity. One names an input by regularity, regular and input number. Properties have
 * private setters and are filled by the constructors or the serialiser. Each type equals only an
 * instance of exactly the same type with the same values, and its hash mixes those same values.
 */
#region

using System;
using System.Globalization;

using ProtoBuf;
using System.Runtime.Serialization;

#endregion

namespace PRIRORA.NetworkTypes
{
  [DataContract]
  [ProtoContract]
  public class MatrixBankValueEventArgs : ValueEventArgs
  {
    [DataMember, ProtoMember(1)]
    public int MatrixNum { get; private set; }

    [DataMember, ProtoMember(2)]
    public int StartInputNum { get; private set; }

    [DataMember, ProtoMember(3)]
    public int StartLayerIndex { get; private set; }

    public MatrixBankValueEventArgs(int matrixNum, int startInputNum, int startLayerIndex)
    {
      MatrixNum = matrixNum;
      StartInputNum = startInputNum;
      StartLayerIndex = startLayerIndex;
    }

    public MatrixBankValueEventArgs()
    {
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as MatrixBankValueEventArgs);
    }

    /// <summary>
    /// Compares all three numbers after the null, reference and exact-type checks, so a derived
    /// instance never equals this one.
    /// </summary>
    public bool Equals(MatrixBankValueEventArgs other)
    {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      if (other.GetType() != GetType())
        return false;
      return MatrixNum == other.MatrixNum
             && StartInputNum == other.StartInputNum
             && StartLayerIndex == other.StartLayerIndex;
    }

    public override int GetHashCode()
    {
      // Multiplication binds tighter than XOR, so this is
      // (((MatrixNum*397)^StartInputNum)*397)^StartLayerIndex; for 1, 2, 3: 397^2 = 399, 399*397 =
      // 158403, 158403^3 = 158400.
      return ((MatrixNum*397) ^ StartInputNum)*397 ^ StartLayerIndex;
    }
  }

  [DataContract]
  [ProtoContract]
  public class MatrixCrosspointValueEventArgs : ValueEventArgs
  {
    [DataMember, ProtoMember(1)]
    public int MatrixNum { get; private set; }

    [DataMember, ProtoMember(2)]
    public int InputNum { get; private set; }

    [DataMember, ProtoMember(3)]
    public AssignerRegularity OutputRegularity { get; private set; }

    [DataMember, ProtoMember(4)]
    public int OutputRegular { get; private set; }

    public MatrixCrosspointValueEventArgs(
      int matrixNum,
      int inputNum,
      AssignerRegularity outputRegularity,
      int outputRegular)
    {
      MatrixNum = matrixNum;
      InputNum = inputNum;
      OutputRegularity = outputRegularity;
      OutputRegular = outputRegular;
    }

    public MatrixCrosspointValueEventArgs()
    {
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as MatrixCrosspointValueEventArgs);
    }

    /// <summary>
    /// Equal only when matrix, input, output regularity and output regular all match, and the exact
    /// runtime types are the same.
    /// </summary>
    protected bool Equals(MatrixCrosspointValueEventArgs other)
    {
      if (other == null)
        return false;
      if (other == this)
        return true;
      if (other.GetType() != GetType())
        return false;
      return MatrixNum == other.MatrixNum
             && InputNum == other.InputNum
             && OutputRegularity == other.OutputRegularity
             && OutputRegular == other.OutputRegular;
    }

    public override int GetHashCode()
    {
      // The enum is cast to its integer value so it can join the same multiply-by-397-and-XOR
      // chain as the other three numbers.
      return ((((MatrixNum*397) ^ InputNum)*397 ^ (int) OutputRegularity)*397 ^ OutputRegular);
    }
  }

  [DataContract]
  [ProtoContract]
  public class MatrixInputValueEventArgs : ValueEventArgs
  {
    /// <summary>
    /// Regularity has no ProtoMember, so only the data-contract form carries it; Regular and
    /// InputNumber use protobuf tags 1 and 2.
    /// </summary>
    [DataMember]
    public AssignerRegularity Regularity { get; private set; }

    [DataMember, ProtoMember(1)]
    public int Regular { get; private set; }

    [DataMember, ProtoMember(2)]
    public int InputNumber { get; private set; }

    public override string ToString()
    {
      return base.ToString() + " " + Regularity.ToString() + " " + Regular.ToString() + " " + InputNumber.ToString();
    }

    public override string ToDisplayString()
    {
      // Shows the helper's label for the regularity, then the regular, then the input number
      // padded to three digits, so input 7 appears as 007.
      return string.Format(
        "{0} {1} input {2:000}",
        AssignerRegularityHelper.Label(Regularity),
        Regular,
        InputNumber);
    }


    public MatrixInputValueEventArgs()
    {
      // A default instance has regularity NotSet with regular and input number 0.
      Regularity = AssignerRegularity.NotSet;
      Regular = 0;
      InputNumber = 0;
    }

    public MatrixInputValueEventArgs(
      AssignerRegularity regularity,
      int regular,
      int inputNumber)
    {
      Regularity = regularity;
      Regular = regular;
      InputNumber = inputNumber;
    }

    public bool Equals(MatrixInputValueEventArgs other)
    {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      if (other.GetType() != GetType())
        return false;
      // Equal when regularity, regular and input number all match and the runtime types are the
      // same.
      return Regularity == other.Regularity
             && Regular == other.Regular
             && InputNumber == other.InputNumber;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as MatrixInputValueEventArgs);
    }

    public override int GetHashCode()
    {
      // Convert.ToInt32 turns the enum into its integer value, which is XORed with the regular and
      // the input number.
      return Convert.ToInt32(Regularity, CultureInfo.InvariantCulture)
             ^ Regular
             ^ InputNumber;
    }
  }

}
