#region Using

using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements a read only function that returns a list of sources for the mix engine function
    /// </summary>
    internal class RegistryDictionary : ReadonlyStringListAssignerFunction
    {
        public RegistryDictionary(string fullName, AssignerRegularity regularity, int sectionNumber, int externalSumIndex)
            : base(fullName, regularity, sectionNumber, externalSumIndex, null, null)
        {
        }

        /// <summary>
        /// Subscribes the to external sum.
        /// </summary>
        /// <param name="mixEngineSources">The mix engine sources.</param>
        public void OpenActivity(Format mixEngineSources)
        {
            // A null source set or null component list sends a null list. Full labels longer than
            // three characters are swapped for the short label, so "Mic" stays while "Microphone"
            // uses its short form.
            var list = mixEngineSources?.FormatComponents?.Select(c => c.FullLabel.Length > 3 ? c.Label : c.FullLabel).ToList();
            SendValue(list);
        }
    }
}
