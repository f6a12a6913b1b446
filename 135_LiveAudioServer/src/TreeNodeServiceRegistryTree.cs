/*
 * Creates parameter controllers for the PageAttributeRegistryTree values that carry a
 * ParameterMappingKeyAttribute. The static constructor computes each such value's
 * ParameterMappingKey once. CloseDriveAndTestStream creates one controller per mapped value and
 * stamps it with its key. Each controller receives a FunctionId, which comes from converting the
 * enum value to its name and passing that name to the lookup delegate supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using SolraLor.GenericControl;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace LiveAudioServer
{
    internal sealed class TreeNodeServiceRegistryTree : OutlineContextStubLoader
    {
        #region Static Members

        static TreeNodeServiceRegistryTree()
        {
            // Values with no attribute are dropped, so no controller is ever built for them.
            _parameterMappingKeys =
                ContextOptionsStubLoader.DetachBookmark<PageAttributeRegistryTree , ParameterMappingKeyAttribute> ( ).Where ( parameter => parameter.Value != null )
                .ToDictionary ( parameter => parameter.Key , parameter => parameter.Value.GetParameterMappingKey ( parameter.Key ) );
        }

        #endregion

        public TreeNodeServiceRegistryTree ( Func<string , FunctionId> lookupParameter , AutoSection parameterSection )
            :
            base ( )
        {
            _lookupParameter = lookupParameter;
            _parameterSection = parameterSection;
        }

        static readonly Dictionary<PageAttributeRegistryTree , ParameterMappingKey> _parameterMappingKeys;

        public Dictionary<PageAttributeRegistryTree , MenuItemDictionaryRegistryTree> CloseDriveAndTestStream ( )
        {
            // Creates a new dictionary and new controllers on each call. If any mapped value has
            // no case in CreateParameterController, the ArgumentException aborts the whole call.
            return _parameterMappingKeys.ToDictionary ( item => item.Key , item => CreateMappedParameterController ( item ) );
        }

        public FunctionId LoadTreeNodeAndTestStream ( PageAttributeRegistryTree p )
        {
            // Calls the delegate with the member name, for example "Gain" for Gain. This must not
            // be called after Dispose(true), because the delegate is set to null there.
            return _lookupParameter ( AssemblyCollectionRegistryTree.LoadControl ( p ) );
        }

        private MenuItemDictionaryRegistryTree CreateParameterController ( PageAttributeRegistryTree p )
        {
            FunctionId url = LoadTreeNodeAndTestStream ( p );

            // Most controllers also receive _parameterSection. GainOffset, AchievedGain and
            // OwnerName get only the FunctionId.
            switch ( p )
            {
                case PageAttributeRegistryTree.Attention:
                    return new AttentionParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.PhantomPower:
                    return new PhantomPowerParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.Mute:
                    return new MuteParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.Gain:
                    return new LineRegistryTree ( url , _parameterSection );
                case PageAttributeRegistryTree.GainOffset:
                    return new AspectOptionsRegistryTree ( url );
                case PageAttributeRegistryTree.AchievedGain:
                    return new SymbolStreamRegistryTree ( url );
                case PageAttributeRegistryTree.HighSensitivity:
                    return new HighGainSensitivityParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.Pad:
                    return new PadParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.HpfIn:
                    return new HpfInParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.NetIoMicGain:
                    // NetIoMicGain and NetIoLineGain share this controller type, and both pass a
                    // null string array.
                    return new RegistryStackRegistryTree ( url , _parameterSection , default ( string[] ) );
                case PageAttributeRegistryTree.NetIoLineGain:
                    return new RegistryStackRegistryTree ( url , _parameterSection , default ( string[] ) );
                case PageAttributeRegistryTree.NetIoAnalogueMicInputMode:
                    return new DanteMicModeParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.NetIoPad:
                    // NetIoPad reuses the same controller type as Pad.
                    return new PadParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.LimiterIn:
                    return new LimiterParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.GainAudition:
                    return new AuditionParameterController ( url , _parameterSection );
                case PageAttributeRegistryTree.OwnerName:
                    return new GroupedOwnerNameParameterController ( url );
                case PageAttributeRegistryTree.LocalOwnership:
                    return new GroupedLocalOwnershipStateParameterController ( url , _parameterSection );

                default:
                    // Reached for any value without a case here. The message is the literal text
                    // "parameterId", not the value.
                    throw new ArgumentException ( "parameterId" );
            }
        }

        #region DisposableObject Members

        protected override void Dispose ( bool disposing )
        {
            try
            {
                if ( disposing )
                {
                    // Only the delegate is cleared; _parameterSection is readonly and stays
                    // referenced.
                    _lookupParameter = null;
                }
            }
            finally
            {
                // The finally block ensures base disposal runs even if the clearing above throws.
                base.Dispose ( disposing );
            }
        }

        #endregion

        private MenuItemDictionaryRegistryTree CreateMappedParameterController ( KeyValuePair<PageAttributeRegistryTree , ParameterMappingKey> item )
        {
            MenuItemDictionaryRegistryTree parameterController = CreateParameterController ( item.Key );
            // Sets the key after construction, so the controller constructors do not receive it.
            parameterController.MappingKey = item.Value;
            return parameterController;
        }

        #region Fields

        Func<string , FunctionId> _lookupParameter;
        readonly AutoSection _parameterSection;

        #endregion
    }
}
