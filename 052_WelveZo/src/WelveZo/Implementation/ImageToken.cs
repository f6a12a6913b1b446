/*
 * Encodes each parameter through ViewTable.RegisterTreeNode, with a codec looked up from codecs,
 * and throws NotSupportedException when no codec is found. Its header is three words: the settable
 * result code, the word count, then a value that BitmapToken derives from the words.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

#endregion

namespace PRIRORA.WelveZo.Implementation {
  internal sealed class ImageToken : StreamInvoker {
    public const ResultCode logAvailable = ( ResultCode )0;

    private ResultCode parameterResultCode;

    public ImageToken( ParameterId parameterId ) : base( parameterId ) {
      // A new instance reports zero until a caller sets another code.
      ParameterResultCode = logAvailable;
    }

    public ResultCode ParameterResultCode {
      get { return parameterResultCode; }
      set { parameterResultCode = value; }
    }

    public EncoderOutput DisconnectGroupAndExtractControl( ILooksUpTypeCodecs codecs, IEnumerable<ParameterData> parameters ) {
      var codec = CloneFileAndExtractControl( codecs );
      if ( codec == null ) {
        throw new NotSupportedException();
      }
      var encoded = parameters.Select( parameter => ViewTable.RegisterTreeNode( parameter, codec ).ToArray() ).ToArray();
      return SaveActivatorAndExtractControl( encoded );
    }

    /// <summary>
    /// Three, matching the words yielded below.
    /// </summary>
    protected override uint AllocateToolbarAndExtractControl => 3;

    /// <summary>
    /// The order is fixed for a reader: result code first, then count, then the derived value.
    /// </summary>
    protected override IEnumerable<uint> PublishDeploymentAndExtractControl( IEnumerable<uint> words ) {
      yield return ( uint )ParameterResultCode;
      yield return ( uint )words.Count();
      yield return BitmapToken.RegisterTreeNode( words );
    }
  }
}
