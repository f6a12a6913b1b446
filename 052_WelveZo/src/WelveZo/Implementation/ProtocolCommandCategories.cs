  /*
   * Moves parameter records between objects and 32-bit wire words in both directions. On the
   * encoding side, the MenuItemTable extension methods emit a datum's dereferencing words followed
   * by its codec-encoded state, and for updates its result code; AssemblyConverter gathers the
   * dereferencing words of many data and adds a two-word header. On the decoding side,
   * ContextProvider reads the parameter id from a ByteStream and prepares a dereferencing scheme.
   * A subclass such as DockingPaneContext then reads the size, checksum and payload, validating
   * each through the base's helpers before filling ParameterDatas. Results and error flags are
   * read afterwards through public properties.
   */
  using System.Diagnostics;
  using SolteRen.ConMon;
  using PRIRORA.WelveZo;
  using PRIRORA.WelveZo.Implementation;
  using PRIRORA.WelveZo.Implementation.Streaming;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using PRIRORA.UtilsLib.Composition;
  using Version = PRIRORA.WelveZo.Version;
  
  namespace PRIRORA.WelveZo.Implementation {
      static class MenuItemTable {
          /// <summary>
          /// Output order is the dereferencing words, then the state words from codec, then the
          /// result code as one final word. Because this is an iterator, neither the assert nor the
          /// null-state exception runs until enumeration starts.
          /// </summary>
          public static IEnumerable<uint> ProcessPlugin(this ParameterData data,
                                                            TypeCodec codec) {
              Debug.Assert(codec != null);
  
              if (data.State == null)
              {
                  throw new InvalidOperationException("State must be non-null to encode for update");
              }
  
              foreach (var word in data.ReplaceControl())
              {
                  yield return word;
              }
              foreach (var word in codec.Encode(data.State))
              {
                  yield return word;
              }
              yield return (uint)data.ResultCode;
          }
  
          /// <summary>
          /// Same layout as ProcessPlugin but without the trailing result-code word, and likewise
          /// deferred until the sequence is enumerated.
          /// </summary>
          public static IEnumerable<uint> DisconnectNetwork(this ParameterData data,
                                                                TypeCodec codec) {
              Debug.Assert(codec != null);
  
              if (data.State == null)
              {
                  throw new InvalidOperationException("State must be non-null to encode for setting");
              }
  
              foreach (var word in data.ReplaceControl())
              {
                  yield return word;
              }
              foreach (var word in codec.Encode(data.State))
              {
                  yield return word;
              }
          }
  
          public static IEnumerable<uint> ReplaceControl(this ParameterData data) {
              return ParameterDeferencing.EncodeDereferencing(data);
          }
      }
  
      /// <summary>
      /// Handles decoding of the payload from the wire into types that can later be
      /// classified.
      /// </summary>
      internal abstract class ContextProvider : EphemeralObject, IReportsDecodingErrors {
          /// <summary>
          /// Set in the constructor from the first value read off the stream; whether it is defined
          /// decides whether any state is decoded.
          /// </summary>
          public readonly ParameterId outputToken;
          /// <summary>
          /// Stays null when outputToken is undefined, so code that uses DereferencingScheme must
          /// first check ParameterStatesAreDecodable.
          /// </summary>
          ParameterDeferencing.Scheme dereferencingScheme;
          uint extractedDataSize;
          bool parameterStatesAreDecodable, dataFailedChecksum, dataAssumedCorrupt;
          ParameterData[] parameterDatas;
  
          protected ContextProvider(Version version, ByteStream stream) {
              Debug.Assert(stream != null);
  
              // Get the numerical id corresponding to the parameter id presented
              // on the wire
              outputToken = TreeNodeManager.DisconnectNetwork(stream);
  
              // Skip legacy fields not used
              if (version.VersionHasLegacyParameterVersioning())
              {
                  AddinEditor.DisconnectNetwork(stream);
              }
  
              // An undefined id disables state decoding; subclass constructors still run after
              // this early return and read the rest of the record themselves.
              ParameterStatesAreDecodable = outputToken.IsDefined();
              if (!ParameterStatesAreDecodable)
              {
                  // Do not obtain encoded state payload because it may be an
                  // unknown type that we cannot decode correctly
                  return;
              }
  
              // Get reference number(s) if any
              DereferencingScheme = new ParameterDeferencing.Scheme(outputToken);
          }
  
          /// <summary>
          /// Upper bound on a payload size, compared by CheckQueueAndDisconnectNetwork; it is
          /// derived from MessagePayload.MaxSizeBytes and computed once for the type.
          /// </summary>
          public static readonly uint variable = MessagePayload.MaxSizeBytes * 4 * 100;
  
          protected static bool CheckQueueAndDisconnectNetwork(uint size) {
              return (size <= variable);
          }
  
          /// <summary>
          /// Constructs a parameter datum based on a parameter dereferencer
          /// </summary>
          /// <param name="dereferencer">parameter dereferencer</param>
          /// <param name="state">parameter state</param>
          /// <param name="resultCode">parameter resultCode</param>
          protected static ParameterData NavigateXmlFileAndDisconnectNetwork(ParameterDereferencer dereferencer = null,
                                                                 object state = null,
                                                                 ResultCode resultCode = default(ResultCode)) {
              // A channel number wins over an ownership domain: a dereferencer carrying both
              // channel 3 and a domain yields a ParameterChannelData for channel 3. A null
              // dereferencer, or one with neither, gives a plain ParameterData.
              if (dereferencer != null)
              {
                  if (dereferencer.ChannelNumber.HasValue)
                  {
                      return new ParameterChannelData(resultCode, dereferencer.ChannelNumber, state);
                  }
                  else if (dereferencer.OwnershipDomain != null)
                  {
                      return new OwnershipDomainData(dereferencer.OwnershipDomain,
                                                     resultCode,
                                                     state);
                  }
              }
  
              return new ParameterData(resultCode,
                                       state);
          }
  
          protected ParameterDeferencing.Scheme DereferencingScheme {
              get {
                  return this.dereferencingScheme;
              }
  
              private set {
                  this.dereferencingScheme = value;
              }
          }
          protected uint ExtractedDataSize {
              get {
                  return this.extractedDataSize;
              }
              private set {
                  this.extractedDataSize = value;
              }
          }
  
          /// <summary>
          /// Set length and check it is valid
          /// </summary>
          /// <returns>whether the length is valid</returns>
          protected bool ShowConditionAndDisconnectNetwork(uint size) {
              // Zero is treated as unset, so a second call after a nonzero size throws rather than
              // overwriting it.
              if (ExtractedDataSize != 0)
              {
                  throw new InvalidOperationException("ExtractedDataSize may only be set once");
              }
              ExtractedDataSize = size;
              if (CheckQueueAndDisconnectNetwork(this.ExtractedDataSize))
              {
                  return true;
              }
              else
              {
                  // An oversized length marks the data corrupt; DockingPaneContext returns at once
                  // on false, before reading the checksum or payload.
                  DataAssumedCorrupt = true;
                  return false;
              }
          }
  
          /// <summary>
          /// Check the crc and set DataFailedChecksum if incorrect
          /// </summary>
          /// <returns>correct</returns>
          protected bool ClearDeploymentAndDisconnectNetwork(uint expectedChecksum, uint[] words) {
              // The checksum is recomputed over the received words with DomainStack.ProcessPlugin,
              // the same routine AssemblyConverter uses to write its header.
              var checksum = DomainStack.ProcessPlugin(words);
              if (checksum == expectedChecksum)
              {
                  return true;
              }
              else
              {
                  DataFailedChecksum = true;
                  return false;
              }
          }
  
          /// <returns>
          /// The <see cref="TypeCodec"/> matching <see cref="outputToken"/> from <paramref name="codecs"/>
          /// </returns>
          protected TypeCodec CheckComponentAndDisconnectNetwork(ILooksUpTypeCodecs codecs)
          {
              // Looks up the encoder for this record's parameter id; what happens for an unknown
              // id is left to codecs.
              return codecs.GetTypeEncoder(this.outputToken);
          }

          public bool ParameterStatesAreDecodable
          {
              get
              {
                  return parameterStatesAreDecodable;
              }
              private set
              {
                  this.parameterStatesAreDecodable = value;
              }
          }
  
          /// <summary>
          /// True iff the payload did not match its checksum.
          /// </summary>
          public bool DataFailedChecksum {
              get {
                  return dataFailedChecksum;
              }
              private set {
                  this.dataFailedChecksum = value;
              }
          }

          public bool DataAssumedCorrupt {
              get {
                  return dataAssumedCorrupt;
              }
              private set {
                  this.dataAssumedCorrupt = value;
              }
          }
  
          public ParameterStateCollection DeleteAddinAndDisconnectNetwork {
              get {
                  // Builds a fresh collection on each read; when ParameterDatas was never set, for
                  // instance after an early constructor return, the collection is empty instead of
                  // failing on null.
                  return new ParameterStateCollection(
                      this.outputToken,
                      ParameterDatas ?? Enumerable.Empty<ParameterData>()
                  );
              }
          }
  
          protected ParameterData[] ParameterDatas {
              get {
                  return parameterDatas;
              }
              set {
                  this.parameterDatas = value;
              }
          }
      }
  
      /// <summary>
      /// A new <see cref="ParameterData" /> altered by a device.
      /// </summary>
      internal class DockingPaneContext : ContextProvider {
          public DockingPaneContext(Version version,  ByteStream stream) : base(version, stream) {
              Debug.Assert(stream != null);
              // The size is validated first; an oversized value returns before the checksum and
              // payload are read, with DataAssumedCorrupt already set by the helper.
              if (!ShowConditionAndDisconnectNetwork(AddinEditor.DisconnectNetwork(stream)))
              {
                  return;
              }
  
              // The checksum and payload are read and verified before the decodability test, so a
              // record whose id is undefined still has them read and checked.
              var checksum = AddinEditor.DisconnectNetwork(stream);
              var words = AddinEditor.ReplaceControl(stream, this.ExtractedDataSize);
              if (!ClearDeploymentAndDisconnectNetwork(checksum, words))
              {
                  return;
              }
  
              // Also guards the DereferencingScheme use below, which is null for an undefined id.
              if (!ParameterStatesAreDecodable)
              {
                  return;
              }
  
              var enumerator = words.AsEnumerable().GetEnumerator();
  
              // ToArray drives the lazy iterator to completion here, while the enumerator is fresh
              // and the payload has passed its checksum.
              ParameterDatas = CopyXmlFileAndDisconnectNetwork(enumerator).ToArray();
          }

          IEnumerable<ParameterData> CopyXmlFileAndDisconnectNetwork(IEnumerator<uint> words) {
              // Counts words consumed; TryDecodeDereferencer advances it by reference, and
              // decoding stops once it reaches ExtractedDataSize.
              uint position = 0;
              while (position < this.ExtractedDataSize)
              {
                  ParameterDereferencer dereferencer = this.DereferencingScheme.TryDecodeDereferencer(words, ref position);
                  // Each datum carries only what the dereferencer gives it: its state is null and
                  // its result code is the default.
                  yield return NavigateXmlFileAndDisconnectNetwork(dereferencer);
              }
          }
      }
  
      /// <summary>
      /// Constructs parameter datum to assist in the encoding process
      /// </summary>
      sealed class AssemblyConverter : XmlFileType {
          public AssemblyConverter(ParameterId parameterId) : base(parameterId) {
          }
  
          /// <summary>
          /// Encodes the reference numbers of <paramref name="datas"/>
          /// </summary>
          /// <param name="datas">an enumerable of <see cref="ParameterData"/> to encode</param>
          /// <returns>the encoded output</returns>
          public EncoderOutput NavigateReferenceAndDisconnectNetwork(IEnumerable<ParameterData> datas) {
              // Each datum's dereferencing words become a separate array, which keeps the
              // per-datum boundaries for DeployActivatorAndDisconnectNetwork.
              var encoded = datas.Select(data => data.ReplaceControl().ToArray()).ToArray();
              return this.DeployActivatorAndDisconnectNetwork(encoded);
          }
  
          /// <summary>
          /// Two, the same number of words that SaveTreeNodeAndDisconnectNetwork yields.
          /// </summary>
          protected override uint AttachDomainAndDisconnectNetwork { get { return 2; } }
  
          /// <summary>
          /// Writes the element count of words and then its checksum; words is enumerated twice,
          /// once by Count and once by the checksum.
          /// </summary>
          protected override IEnumerable<uint> SaveTreeNodeAndDisconnectNetwork(IEnumerable<uint> words)
          {
              // num_parameters
              yield return (uint)words.Count();
              // CRC
              yield return DomainStack.ProcessPlugin(words);
          }
      }
  }
