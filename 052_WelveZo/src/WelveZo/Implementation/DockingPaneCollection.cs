/*
 * Decodes a parameter block from a byte stream. The constructor reads a control value, a count and
 * ExtractedDataSize words, and returns early when any check fails. Otherwise it decodes parameters
 * with a codec looked up from codecs, giving each one the default result code.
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
  internal class DockingPaneCollection : IconToken {
    public DockingPaneCollection( Version version, ByteStream stream, ILooksUpTypeCodecs codecs )
      : base( version, stream ) {
      if ( !DisconnectFormAndExtractControl( ServerInfo.ExtractControl( stream ) ) ) {
        return;
      }
      var count = ServerInfo.ExtractControl( stream );
      var words = ServerInfo.EnableQueue( stream, ExtractedDataSize );
      if ( !ExtractComponentAndExtractControl( count, words ) ) {
        return;
      }
      if ( !ParameterStatesAreDecodable ) {
        return;
      }
      // ToArray runs the lazy decoder at once, so all decoding, and any codec exception, happens
      // inside the constructor.
      var enumerator = words.AsEnumerable().GetEnumerator();
      ParameterDatas = DecodeParameters( enumerator, codecs ).ToArray();
    }

    private IEnumerable<ParameterData> DecodeParameters( IEnumerator<uint> words, ILooksUpTypeCodecs codecs ) {
      var codec = ClearDomainAndExtractControl( codecs );
      if ( codec == null ) {
        yield break;
      }
      var position = 0u;
      while ( position < ExtractedDataSize ) {
        var dereferencer = DereferencingScheme.TryDecodeDereferencer( words, ref position );
        object value;
        // The codec is given the words left after any dereferencer words; for example, size 4 at
        // position 1 gives 3.
        var maxWords = ExtractedDataSize - position;
        position += codec.Decode( words, maxWords, out value );
        yield return InsertEditorAndExtractControl( dereferencer, value, default( ResultCode ) );
      }
    }
  }
}
