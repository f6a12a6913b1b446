/*
 * Decodes a parameter block in which each parameter is followed by its own result code word. A
 * header of result code and count is read unless skipHeader is set and the lock is not NotAllowed.
 * When the lock is NotAllowed, the data words are read through a new ByteStream and the block
 * decodes to a single null parameter.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using Version = PRIRORA.WelveZo.Version;

#endregion

namespace PRIRORA.WelveZo.Implementation {
  internal sealed class ProjectEditor : IconToken {
    public readonly ResultCode childData;

    public ProjectEditor( Version version, ByteStream stream, ILooksUpTypeCodecs codecs, bool skipHeader )
      : base( version, stream ) {
      // When the header is skipped, childData is zero and the count check is bypassed.
      var headerSkipped = !TogglePathAndExtractControl && skipHeader;
      childData = ( ResultCode )( headerSkipped ? 0u : ServerInfo.ExtractControl( stream ) );
      // A false result here does not stop decoding, unlike the checks below.
      DisconnectFormAndExtractControl( ServerInfo.ExtractControl( stream ) );
      var count = headerSkipped ? 0u : ServerInfo.ExtractControl( stream );
      var words = ServerInfo.EnableQueue( TogglePathAndExtractControl ? new ByteStream( stream ) : stream, ExtractedDataSize );
      if ( !headerSkipped && !ExtractComponentAndExtractControl( count, words ) ) {
        return;
      }
      if ( !ParameterStatesAreDecodable ) {
        return;
      }
      ParameterDatas = TogglePathAndExtractControl ? nullParameterDatas : DecodeParameters( words.AsEnumerable().GetEnumerator(), codecs ).ToArray();
    }

    private static readonly ParameterData[] nullParameterDatas = new[] { new ParameterData( null ) };

    public bool TogglePathAndExtractControl => @lock == ParameterId.NotAllowed;

    private IEnumerable<ParameterData> DecodeParameters( IEnumerator<uint> words, ILooksUpTypeCodecs codecs ) {
      var codec = ClearDomainAndExtractControl( codecs );
      if ( codec == null ) {
        yield break;
      }
      var position = 0u;
      while ( position < ExtractedDataSize ) {
        var dereferencer = DereferencingScheme.TryDecodeDereferencer( words, ref position );
        object value;
        // One word is held back for the trailing result code. Size 6 at position 0 gives 5. A
        // codec taking 2 words moves the position to 2, and the result code moves it to 3, so two
        // parameters fill the block.
        var maxWords = ExtractedDataSize - position - 1u;
        position += codec.Decode( words, maxWords, out value );
        if ( !words.MoveNext() ) {
          throw new InvalidOperationException();
        }
        position++;
        var resultCode = ( ResultCode )words.Current;
        yield return InsertEditorAndExtractControl( dereferencer, value, resultCode );
      }
    }
  }
}
