/*
 * Abstract TeltanexDictionary marked as a composition export under the TeltanexDictionary
 * contract, adding no members of its own.
 */
using System.ComponentModel.Composition;

namespace PRIRORA.IODevice
{
    [Export(typeof (TeltanexDictionary))]
    public abstract class TreeNodeList : TeltanexDictionary
    {
    }
}
