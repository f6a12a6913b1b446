/*
 * Shared MEF part that indexes every imported device-type handler by the BlacklightDeviceType it
 * reports, and looks handlers up by that type.
 */
#region Using Directives

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NodeConverter
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> _saveStreamFiled;

        [ImportingConstructor]
        private NodeConverter([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> saveMenuIDFiled)
        {
            // ToDictionary throws on a duplicate key, so two handlers for one device type make
            // construction fail.
            _saveStreamFiled = saveMenuIDFiled.ToDictionary(dictionaryItem => dictionaryItem.HandledDeviceType,
                dictionaryItem => dictionaryItem);
        }

        public IHandlesBlacklightDeviceType SaveStream(BlacklightDeviceType blacklightDeviceType)
        {
            IHandlesBlacklightDeviceType result;
            // A device type without a handler gives null rather than an exception.
            return !_saveStreamFiled.TryGetValue(blacklightDeviceType, out result) ? null : result;
        }
    }
}
