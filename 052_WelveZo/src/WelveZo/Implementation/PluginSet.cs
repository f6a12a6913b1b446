/*
 * Converts an OwnerName to and from words by handing its ASCII bytes, with a word count of eight,
 * to PluginFactory helpers.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Utilities to encode and decode owner names.
    /// </summary>
    internal static class PluginSet {
        public const ushort handlerCount = 8;
        public static IEnumerable<uint> ClearServer(PRIRORA.WelveZo.Ownership.OwnerName name) { 
            return PluginFactory.AttachConnection(name.AsciiBytes.AsEnumerable().GetEnumerator(), 
                PluginSet.handlerCount);
        }   
        public static PRIRORA.WelveZo.Ownership.OwnerName AttachConnection(IEnumerator<uint> words, 
            out byte[] nameBytes) { 
            // Consumes eight words; nameBytes is assigned before validation, so the caller gets
            // the raw bytes even when the result is null.
            nameBytes = PluginFactory.DeployControl(words.Take(PluginSet.handlerCount)).ToArray();
            
            if (!PRIRORA.WelveZo.Ownership.OwnerName.BytesDefineValidName(nameBytes)) {
                return null;
            }

            return new PRIRORA.WelveZo.Ownership.OwnerName(nameBytes);
        }
    }
}
