/*
 * Turns each ParameterData into a word array with ConfigContext.DetachBookmark, without any codec
 * lookup, and passes the jagged array to AddServerAndTestStream. ToggleMenu yields the word count
 * and then a ConnectWindow value.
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
    internal sealed class TreeNodeInfo : ServerTree {

        public TreeNodeInfo(ParameterId urlList)
            : base(urlList)
        { }

        public EncoderOutput EditImageAndTestStream(IEnumerable<ParameterData> urlList) {
            uint[][] activationContext;
            // Select keeps the input order, and ToArray takes every encoding once before
            // AddServerAndTestStream runs.
            activationContext = urlList.Select(OrderEditorAndTestStream).ToArray();
            return AddServerAndTestStream(activationContext);
        }

        protected override IEnumerable<uint> ToggleMenu(IEnumerable<uint> urlList) {
            // The input is enumerated twice, here for the count and again by ConnectWindow, so it
            // must be re-enumerable.
            yield return (uint)urlList.Count();
            yield return NetworkEventArgs.ConnectWindow(urlList);
        }

        private static uint[] OrderEditorAndTestStream(ParameterData urlList) {
            return ConfigContext.DetachBookmark(urlList).ToArray();
        }
    } // class

} // namespace
