/*
 * Builds two static lookup tables from the pairs that ContextOptionsStubLoader.DetachBookmark
 * returns: one keyed by PageAttributeRegistryTree value and one keyed by that value's name. Both
 * map to DisplayAs.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    internal static class AssemblyCollectionRegistryTree
    {
        static AssemblyCollectionRegistryTree()
        {
            _optionsCollection = ContextOptionsStubLoader.DetachBookmark<PageAttributeRegistryTree , ViewHelperRegistryTree> ( ).ToDictionary ( program => program.Key , program => program.Value.DisplayAs );
            // This must run after _optionsCollection is filled, because it rekeys that table by
            // member name. For example, the key Gain becomes "Gain".
            _qualitySettingCollection = _optionsCollection.ToDictionary ( item => item.Key.LoadControl ( ) , item => item.Value );
        }

        /// <summary>
        /// ToString on the enum gives the member name, which serves as the string key here and in
        /// the parameter lookup.
        /// </summary>
        public static string LoadControl ( this PageAttributeRegistryTree types )
        {
            return types.ToString ( );
        }

        static readonly Dictionary<PageAttributeRegistryTree , DisplayAs> _optionsCollection;

        static readonly Dictionary<string , DisplayAs> _qualitySettingCollection;
        /// <summary>
        /// Returns the dictionary instance itself, so callers share it and could change it without
        /// affecting _optionsCollection.
        /// </summary>
        public static Dictionary<string , DisplayAs> QuoteOptions
        {
            get { return _qualitySettingCollection; }
        }

        public static DisplayAs NavigateSolution ( this PageAttributeRegistryTree types )
        {
            return AssemblyResolverStubLoader.ConnectWindow ( _optionsCollection , types , DisplayAs.Unknown );
        }
    }
}
