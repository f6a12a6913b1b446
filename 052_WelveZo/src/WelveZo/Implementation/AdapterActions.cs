/*
 * Decodes parameter records from a ByteStream word by word and encodes them back into word
 * sequences. The two ResourceInfo subclasses read header words and then ExtractedDataSize trailer
 * words, and check them. They then walk those trailer words with one enumerator, letting a
 * dereferencer and a type codec each take what they need. The two PackageToken subclasses look up
 * a codec, encode each ParameterData and supply their own header words. The closing abstract codec
 * encodes any object as an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
  internal class ReferenceManager : ResourceInfo
  {
    public ReferenceManager(Version parentName, ByteStream lastSyncObject, 
      ILooksUpTypeCodecs nextWrapper) : base(parentName, lastSyncObject)
    {
      // Reads go in a fixed order: a word for ReplacePackageAndClearCommand, the length word, then
      // the trailer words. Each early return leaves ParameterDatas unassigned by this constructor.
      if (ReplacePackageAndClearCommand(ComponentLoader.SearchDevice(lastSyncObject)) == false)
        return;

      var lengthWord = ComponentLoader.SearchDevice(lastSyncObject);
      var trailers = ComponentLoader.AllocateTemplate(lastSyncObject, ExtractedDataSize);
      if (QuoteToolbarAndClearCommand((uint)lengthWord, trailers) == false)
        return;
      if (ParameterStatesAreDecodable == false)
        return;
      var enumerator = trailers.AsEnumerable().GetEnumerator();
      // ToArray runs the lazy decoder now, so the one enumerator over trailers is consumed once
      // and in order.
      ParameterDatas = ReplaceQueueAndClearCommand(enumerator, nextWrapper).ToArray();
    }

    private IEnumerable<ParameterData> ReplaceQueueAndClearCommand(
      IEnumerator<uint> parentName,
      ILooksUpTypeCodecs lastSyncObject)
    {
      var triggerArgs = SplitPackageAndClearCommand(lastSyncObject);
      if (triggerArgs != null)
        // if triggerArgs is null, don't decode parameters.
        for (var cancelID = 0u; cancelID < ExtractedDataSize;)
        {
          // cancelID counts the trailer words used so far, and the dereferencer advances both it
          // and the enumerator. For example, with ExtractedDataSize 5 and a one-word dereferencer,
          // cancelID becomes 1 and the codec may use up to 4 words.
          var firstLine = DereferencingScheme.TryDecodeDereferencer(parentName, ref cancelID);
          var firstUri = ExtractedDataSize - cancelID;
          object firstTerm;
          cancelID += triggerArgs.Decode(parentName, firstUri, out firstTerm);
          yield return BuildRegistryAndClearCommand(firstLine, firstTerm);
        }
    }
  }

  internal sealed class MenuItemType : PackageToken
  {
    public MenuItemType(ParameterId parentName)
      : base(parentName)
    {
    }

    public EncoderOutput ExitQueueAndClearCommand(ILooksUpTypeCodecs parentName, IEnumerable<ParameterData> lastSyncObject)
    {
      var firstName = SaveActionAndClearCommand(parentName);
      if (firstName == null)
        throw new System.NotSupportedException();
      // Each ParameterData becomes its own uint array, and an empty input passes an empty outer
      // array on.
      var firstUri = lastSyncObject.Select(containerSet => BitmapToken.ClearCommand(containerSet, firstName).ToArray()).ToArray();
      return SortDirectoryAndClearCommand(firstUri);
    }

    protected override uint SelectStoreAndClearCommand
    {
      // This equals the two words that BatchBuildTemplateAndClearCommand yields below.
      get { return 2u;  }
    }

    protected override IEnumerable<uint> BatchBuildTemplateAndClearCommand(
      IEnumerable<uint> parentName)
    {
      // parentName is enumerated twice, by Count and by SplitReference, so it must give the same
      // words both times.
      var firstVector = (uint)parentName.Count();
      yield return firstVector;
      yield return LineSet.SplitReference(parentName);
    }
  }

  internal sealed class VectorSet : ResourceInfo
  {
    /// <summary>
    /// This one array, holding a single null-valued ParameterData, is shared by every instance
    /// whose LoadMethodAndClearCommand is true.
    /// </summary>
    private static readonly ParameterData[] dataCollection = { new ParameterData(null) };
    public readonly ResultCode nextManager;

    public VectorSet(Version parentName, ByteStream lastSyncObject, ILooksUpTypeCodecs nextWrapper,
      bool containerSet)
      : base(parentName, lastSyncObject)
    {
      // When syncObject is true, the result code and the signature length are not read,
      // nextManager is 0 and the trailer check is skipped.
      var syncObject = LoadMethodAndClearCommand == false && containerSet;
      nextManager = (ResultCode)(syncObject ? 0 : ComponentLoader.SearchDevice(lastSyncObject));
      // Unlike in ReferenceManager, a false result here does not stop decoding.
      ReplacePackageAndClearCommand(ComponentLoader.SearchDevice(lastSyncObject));
      var signatureLen = syncObject ? 0u : ComponentLoader.SearchDevice(lastSyncObject);
      // With no active parameter, the trailer is read through a new ByteStream built from the
      // given one.
      var iterator = LoadMethodAndClearCommand ? new ByteStream(lastSyncObject) : lastSyncObject;
      var trailerData = ComponentLoader.AllocateTemplate(iterator, ExtractedDataSize);
      if (syncObject == false && QuoteToolbarAndClearCommand(signatureLen, trailerData) == false)
        return;
      if (ParameterStatesAreDecodable == false)
        return;

      ParameterDatas = LoadMethodAndClearCommand ? dataCollection : ReplaceQueueAndClearCommand(trailerData.AsEnumerable().GetEnumerator(), nextWrapper).ToArray();
    }

    public bool LoadMethodAndClearCommand
    {
      get { return activeVariable == ParameterId.None; }
    }

    private IEnumerable<ParameterData> ReplaceQueueAndClearCommand(
      IEnumerator<uint> parentName,
      ILooksUpTypeCodecs lastSyncObject)
    {
      var triggerArgs = SplitPackageAndClearCommand(lastSyncObject);
      if (triggerArgs != null)
        // if triggerArgs is null, don't decode parameters.
        for (var cancelID = 0u; cancelID < ExtractedDataSize;)
        {
          var firstLine = DereferencingScheme.TryDecodeDereferencer(parentName, ref cancelID);
          // One word is held back for the result code after each value, and since cancelID <
          // ExtractedDataSize the subtraction cannot wrap. For example, with size 6, a one-word
          // dereferencer and a four-word value bring cancelID to 5, the result code makes it 6,
          // and the loop ends.
          var firstNote = ExtractedDataSize - cancelID - 1;
          object firstTerm;
          cancelID += triggerArgs.Decode(parentName, firstNote, out firstTerm);

          // A missing result-code word throws instead of ending the sequence quietly.
          if (parentName.MoveNext() == false)
            throw new System.InvalidOperationException();
          cancelID++;
          var firstGenerator = (ResultCode)parentName.Current;
          yield return BuildRegistryAndClearCommand(firstLine, firstTerm, firstGenerator);
        }
    }
  }


  internal sealed class ViewManager : PackageToken
  {
    public const ResultCode namesHandle = 0;
    private ResultCode syncObjectCache;

    public ViewManager(ParameterId parentName)
      : base(parentName)
    {
      ParameterResultCode = namesHandle;
    }

    public ResultCode ParameterResultCode
    {
      get { return syncObjectCache; }
      set { syncObjectCache = value; }
    }

    public EncoderOutput ExitQueueAndClearCommand(ILooksUpTypeCodecs parentName, IEnumerable<ParameterData> lastSyncObject)
    {
      var firstName = SaveActionAndClearCommand(parentName);
      if (firstName == null)
        throw new System.NotSupportedException();
      var firstUri = lastSyncObject.Select(containerSet => BitmapToken.SplitReference(containerSet, firstName).ToArray()).ToArray();
      return SortDirectoryAndClearCommand(firstUri);
    }

    protected override uint SelectStoreAndClearCommand
    {
      // This equals the three words yielded below.
      get { return 3u;  }
    }

    protected override IEnumerable<uint> BatchBuildTemplateAndClearCommand(
      IEnumerable<uint> parentName)
    {
      // The header order is the result code, the word count, then a word that
      // LineSet.SplitReference derives from the same words.
      yield return (uint)ParameterResultCode;
      var firstLine = (uint)parentName.Count();
      yield return firstLine;
      yield return LineSet.SplitReference(parentName);

    }
  }
  internal abstract class DockingPaneHelper : TypeCodec
  {
    protected DockingPaneHelper()
    {
    }

    /// <summary>
    /// Subclasses that don't override Encode produce no words for any object.
    /// </summary>
    public override IEnumerable<uint> Encode(object obj)
    {
      yield break;
    }
  }
}
