/*
 * Encodes parameters with a codec looked up from codecs and throws NotSupportedException when none
 * is found. The base assembles the output from the per-parameter word arrays. The header this type
 * adds is two words: the word count, then a value that BitmapToken derives from the words.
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
  internal sealed class FunctionSerializer : StreamInvoker {
    public FunctionSerializer( ParameterId parameterId ) : base( parameterId ) {
    }

    public EncoderOutput DisconnectGroupAndExtractControl( ILooksUpTypeCodecs codecs, IEnumerable<ParameterData> parameters ) {
      var codec = CloneFileAndExtractControl( codecs );
      if ( codec == null ) {
        throw new NotSupportedException();
      }
      var encoded = parameters.Select( parameter => ViewTable.ExtractControl( parameter, codec ).ToArray() ).ToArray();
      return SaveActivatorAndExtractControl( encoded );
    }

    /// <summary>
    /// This must equal the number of words yielded by the override below.
    /// </summary>
    protected override uint AllocateToolbarAndExtractControl => 2;

    protected override IEnumerable<uint> PublishDeploymentAndExtractControl( IEnumerable<uint> words ) {
      yield return ( uint )words.Count();
      yield return BitmapToken.RegisterTreeNode( words );
    }
  }
}
