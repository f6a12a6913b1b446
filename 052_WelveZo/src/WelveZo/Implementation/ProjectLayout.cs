/*
 * Encodes a sequence of ParameterData into word arrays with a TypeCodec found through the given
 * lookup, then passes the jagged array to AddServerAndTestStream. ToggleMenu yields the word count
 * followed by a value from NetworkEventArgs.ConnectWindow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
    internal sealed class ProjectLayout : ServerTree {

        public ProjectLayout(ParameterId urlList)
            : base(urlList)
        { }


        public EncoderOutput EditImageAndTestStream(ILooksUpTypeCodecs urlList, IEnumerable<ParameterData> cancelInitialized) {
            TypeCodec parentVersion = PublishDialogAndTestStream(urlList);
            // A lookup that gives no codec is rejected before any entry is encoded.
            if (parentVersion == null)
                throw new NotSupportedException();
            uint[][] activationContext = cancelInitialized.Select(parameterData => ConfigContext.TestStream(parameterData, parentVersion).ToArray()).ToArray();
            return AddServerAndTestStream(activationContext);
        }

        protected override IEnumerable<uint> ToggleMenu(IEnumerable<uint> urlList) {
            // The input is enumerated twice, once here for the count and again by ConnectWindow,
            // so it must be re-enumerable.
            yield return (uint)urlList.Count();
            yield return NetworkEventArgs.ConnectWindow(urlList);
        }
    } // class

} // namespace
