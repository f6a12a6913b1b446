namespace PRIRORA.WelveZo.Implementation {
  using Ownership;  using UtilsLib;  using WelveZo.Implementation.Streaming;  using System;  using System.IO;  using System.Linq;  using System.Diagnostics;  using System.Collections;  using System.Collections.Generic;


  /// <summary>
  /// A converter implementation for uint values.
  /// </summary>
  [TypeAttribute(typeof(uint))]
  internal sealed class UInt32TypeCodec
      : TypeCodec {
    #region ctors and initializers

    public UInt32TypeCodec() {
    }
    #endregion ctors and initializers

    #region methods


    public override IEnumerable<uint> Encode(object obj) {
      // The box may hold a uint or an int. Negative ints keep their bit pattern, so -1 becomes 0xFFFFFFFF.
      uint value = obj is uint ? (uint)obj : (uint)(int)obj;

      yield return value;
    }

    /// <summary>
    /// Decodes the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>

    public override object Decode(BinaryReader reader, uint maxWords) {
      PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode UInt32");

      return reader.ReadUInt32BigEndian();
    }
    #endregion methods
  }

  /// <summary>
  /// A converter implementation for void values.
  /// </summary>
  [TypeAttribute(typeof(void))]
  internal sealed class VoidTypeCodec
      : TypeCodec {
    #region ctors and initializers

    public VoidTypeCodec() {
    }
    #endregion ctors and initializers

    #region methods


    public override IEnumerable<uint> Encode(object obj) {
      // Void still takes up one zero word on the wire.
      yield return 0;
    }

    /// <summary>
    /// Decodes the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>

    public override object Decode(BinaryReader reader, uint maxWords) {
      // The one zero word that Encode writes is read and dropped.
      reader.ReadUInt32BigEndian();
      return 0;
    }
    #endregion methods
  }


  /// <summary>
  /// Encoding and decoding of <see cref="Domain"/> objects.
  /// </summary>
  internal static class DomainCodec {
    #region constant fields

    /// <summary>
    /// Number of 32-bit words needed for a binary encoding of <code>Domain</code> keys.
    /// </summary>
    public const ushort Length = 3;
    #endregion constant fields
    #region methods

    /// <summary>
    /// Encodes the given <code>Domain</code> object <code>domain</code> as 32-bit words.
    /// </summary>
    public static IEnumerable<uint> Encode(Domain domain) {

      PriroraAssert.Assert(domain != null);


      yield return (uint)domain.Id;

      yield return domain.Index;

      yield return domain.Tier;
    }

    /// <summary>
    /// Reads a <code>Domain</code> object from the reader.
    /// </summary>
    public static Domain Decode(BinaryReader reader) {
      PriroraAssert.Assert(reader != null);

      // Reads exactly Length = 3 words, in the order id, index, tier, which matches Encode.
      var values = Enumerable.Range(0, Length).Select(_ => reader.ReadUInt32BigEndian()).ToArray();


      // The id word is cast through int, so it is read back as a signed value.
      return Domain.Build((DomainId)(int)values[0], values[1], values[2]);
    }
    #endregion methods
  }

  /// <summary>
  /// Encoding and decoding of <code>OwnerId</code> objects.
  /// </summary>
  internal static class OwnerIdCodec {
    #region constant fields

    /// <summary>
    /// The number of 32-bit words needed for a binary encoding of <code>OwnerId</code> keys.
    /// </summary>
    public const ushort Length = 2;
    #endregion constant fields
    #region methods

    /// <summary>
    /// Encodes the given <code>OwnerId</code> object <code>key</code> as 32-bit words.
    /// </summary>
    public static IEnumerable<uint> Encode(OwnerId key) {

      PriroraAssert.Assert(key != null);


      yield return HighWord(key);

      yield return LowWord(key);
    }

    private static uint HighWord(OwnerId key) {
      PriroraAssert.Assert(key != null);

      // Taking bits 63..32 and then bits 31..0 makes the id round-trip through FromWords.
      return (uint)(key.Value >> 32);
    }

    private static uint LowWord(OwnerId key) {
      PriroraAssert.Assert(key != null);

      return (uint)key.Value;
    }

    /// <summary>
    /// Reads an <code>OwnerId</code> object from the reader.
    /// </summary>
    public static OwnerId Decode(BinaryReader reader) {
      PriroraAssert.Assert(reader != null);

      var values = Enumerable.Range(0, Length).Select(_ => reader.ReadUInt32BigEndian()).ToArray();
      return FromWords(values[0], values[1]);
    }

    public static OwnerId FromWords(uint mostSignificant, uint leastSignificant) {
      // Two zero words map to OwnerId.None and not to a new OwnerId of value 0.
      if (mostSignificant == 0 && leastSignificant == 0) {
        return OwnerId.None;
      }
      // The high word 0x1 and the low word 0x2 give 0x0000000100000002.
      return new OwnerId(((ulong)mostSignificant << 32) | leastSignificant);
    }
    #endregion methods
  }



  /// <summary>
  /// Encoding and decoding functions for the <code>Level</code> property.
  /// </summary>
  internal static class OwnerLevelCodec {
    #region constant fields

    /// <summary>
    /// The number of 32-bit words needed to encode the <code>Level</code> property.
    /// </summary>
    public const ushort Length = 1;
    #endregion constant fields
    #region methods

    public static IEnumerable<uint> Encode(uint level) {

      yield return level;
    }

    public static uint Decode(BinaryReader reader) {
      PriroraAssert.Assert(reader != null);

      return reader.ReadUInt32BigEndian();
    }
    #endregion methods
  }

  internal static class OwnerNameCodec {
    #region constant fields

    /// <summary>
    /// Number of 32-bit words needed to encode an <code>OwnerName</code>.
    /// </summary>
    public const ushort Length = 8;
    #endregion constant fields
    #region methods

    public static IEnumerable<uint> Encode(OwnerName name) {
      PriroraAssert.Assert(name != null);

      return Enumerable.Range(0, Length).Select(index => {
        byte[] buffer = new byte[4];
        // Reads bytes index*4 to index*4+3 of AsciiBytes, so the name must hold at least Length*4
        // = 32 bytes, or Array.Copy throws.
        Array.Copy(name.AsciiBytes, index * 4, buffer, 0, 4);
        // BitConverter follows the host byte order, so reversing on a little-endian host puts the
        // first name byte in the high byte of the word. The bytes A,B,C,D give the word
        // 0x41424344.
        Array.Reverse(buffer);
        return BitConverter.ToUInt32(buffer, 0);
      });
    }

    public static OwnerName Decode(BinaryReader reader, out byte[] nameBytes) {
      PriroraAssert.Assert(reader != null);

      // Each big-endian word is flipped back into its four bytes, so the 32 name bytes come out in
      // the order they had on the wire, the mirror of Encode.
      nameBytes = Enumerable.Range(0, Length).SelectMany(_ => BitConverter.GetBytes(reader.ReadUInt32BigEndian()).Reverse()).ToArray();

      if (!OwnerName.BytesDefineValidName(nameBytes)) {
        return null;
      }

      return new OwnerName(nameBytes);
    }
    #endregion methods
  }

  /// <summary>
  /// Implementation of the <code>TypeCodec</code> interface to read and write <code>Owner</code> objects.
  /// </summary>
  [TypeAttribute(typeof(Owner))]
  internal sealed class OwnerTypeCodec
      : TypeCodec {
    #region constant fields

    /// <summary>
    /// An <code>Owner</code> contains two 32-bit words for its id, 8 32-bit words for its
    /// name plus 1 for its level.
    /// </summary>
    private const ushort WordCount = 2 + 8 + 1;
    #endregion constant fields
    #region methods


    private static readonly TraceSource trace = new PRIRORA.Severity.SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");


    public override IEnumerable<uint> Encode(object obj) {

      var owner = obj as Owner;
      if (owner == null) {
        throw new InvalidOperationException();
      }

      // The words go out in the order id, name, level, which must match the order Decode reads
      // them. ToArray runs the lazy encoders now, so a null name fails here and not later during
      // enumeration.
      return Enumerable.ToArray(Enumerables.Flatten(
        OwnerIdCodec.Encode(owner.Id),
        OwnerNameCodec.Encode(owner.Name),
        OwnerLevelCodec.Encode(owner.Level)));
    }


    public override object Decode(BinaryReader reader, uint maxWords) {
      PriroraAssert.Assert(reader != null);

      // The three codecs below read 2 + 8 + 1 = 11 words in a row. This check must come first so
      // that a short frame is not read partway.
      if (maxWords < WordCount) {
        throw new InvalidOperationException("Insufficient words to decode a " + typeof(Owner));
      }

      OwnerId id = OwnerIdCodec.Decode(reader);

      byte[] nameBytes;
      OwnerName name = OwnerNameCodec.Decode(reader, out nameBytes);

      // The level is read even when the name is invalid, so that all WordCount words are taken off
      // the reader and the next value starts in the right place.
      uint level = OwnerLevelCodec.Decode(reader);

      // An invalid name yields null rather than an exception, after all 11 words are consumed. The
      // log shows the name bytes up to the first zero.
      if (name == null) {
        trace.TraceEvent(TraceEventType.Warning, 0, "Failed to decode valid owner name from {0}.", nameBytes.TakeWhile(c => c != 0).AsString());

        return null;
      }

      return new Owner(id, name, level);
    }
    #endregion methods
  }

  /// <summary>
  /// Helper functions for the <code>Operations.Result</code> enumeration.
  /// </summary>
  internal static class ResultHelpers {
    #region methods

    public static bool RequiresParameterStates(Operations.Result result) {
      switch (result) {
        case Operations.Result.handle:
        case Operations.Result.window:
        case Operations.Result.call:
          return true;

        default:
          return false;
      }
    }

    public static bool RequiresNonNullStates(Operations.Result result) {
      switch (result) {
        case Operations.Result.window:
        case Operations.Result.call:
          return true;

        default:
          return false;
      }
    }


    public static void ValidateParameterStates(this Operations.Result result, IEnumerable<ParameterStateCollection> results) {
      if (results == null) {
        // A null sequence is accepted for every result except handle, window and call.
        if (RequiresParameterStates(result)) {
          throw new ArgumentNullException("parameterStates", "Parameter states must be provided for result " + result);
        }
      }
      else {
        var resultsArray = results.ToArray();
        // A handle result needs the sequence but accepts null entries in it, while window and call
        // accept none.
        if (RequiresNonNullStates(result)) {

          // For these results every collection needs non-null States, and each state must itself
          // be non-null.
          if (resultsArray.Any(r => r == null || r.States == null) || resultsArray.SelectMany(r => r.States).Any(s => s == null)) {
            throw new ArgumentException("parameterStates");
          }
        }
      }
    }
    #endregion methods
  }

} // namespace
