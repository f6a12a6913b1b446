/*
 * Builds the "Path Live" menu tree and caches one tree per EventMenuType, using the same
 * lock-and-build-once pattern as the automation builder. ExtractTemplate walks three regularity
 * kinds, Global, StudioLevel and ControlMonitorLevel. For each of their regulars it adds a submenu
 * containing a "Tx Mode" group of three items. EventDestination menus also get a "Mic Live" group
 * in each submenu.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.MenuLists.MenuListsManager;
using System.Collections.Generic;

namespace ViewModel
{
    internal sealed class XmlFileSettingsConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Holds the built trees by menu type and is accessed only under the parentNode lock, so
        /// InsertResource returns the same instance on later calls.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> windowHandle = new Dictionary<EventMenuType, MenuListNode>();
        
        private readonly object  parentNode  = new object();

        public XmlFileSettingsConditionSet()
        { }

        public MenuListNode InsertResource(EventMenuType wrapperLength)
        {
            MenuListNode break_1;

            lock (parentNode )
            {
                if (!windowHandle.TryGetValue(wrapperLength, out break_1))
                {
                    // The tree is built while the lock is held, so a type is never built twice at
                    // the same time.
                    break_1 = ExtractTemplate (wrapperLength);
                    windowHandle[wrapperLength] = break_1;
                }

            }

            return break_1  ;
        }

        private MenuListNode ExtractTemplate(EventMenuType wrapperLength)
        {
            MenuListNode extractTemplate = FunctionCollectionConditionSet.AttachStub("Path Live");
            
            // Maps each regularity kind to the base title of its submenus.
            var intValue = new Dictionary<AssignerRegularity, string> {
                { AssignerRegularity.Global, "Path Live Global" },
                { AssignerRegularity.StudioLevel, "Studio"},
                { AssignerRegularity.ControlMonitorLevel, "Control Monitor" }
            };
            
            foreach (var text in intValue)
            {
                var scaFactorKey = text.Key;
                
                var ttbKey = text.Value;
                
                foreach (var regVal in AssignerRegularityHelper.AllRegulars (scaFactorKey))
                {
                    // The regular's value is appended only when its kind has more than one
                    // regular. A lone Global regular gives "Path Live Global", while a Studio
                    // regular 2 among several gives "Studio 2".
                    var text2 = ttbKey + ((AssignerRegularityHelper.NumRegulars (scaFactorKey) > 1) ? (" " + regVal) : string.Empty);
                    
                    var keyValue = FunctionCollectionConditionSet.AttachStub(text2);
                    
                    var menuismith = FunctionCollectionConditionSet.AttachStub("Tx Mode");
                    
                    // Shared prefix for the long labels, as in "Studio 2: Tx Mode Off".
                    var menuValue = text2 + ": Tx Mode ";
                    
                    // The same identifiers repeat in every submenu and differ only in the kind and
                    // regular passed with them.
                    var epsilonKeyed = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", scaFactorKey, regVal, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, menuValue + "Off");
                    
                    menuismith.AddChild(new FunctionMenuListNode(epsilonKeyed));
                    
                    var menuismith2 = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", scaFactorKey, regVal, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, menuValue + "Rehearsal");
                    
                    menuismith.AddChild(new FunctionMenuListNode(menuismith2));
                    
                    var menuismith3 = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", scaFactorKey, regVal, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, menuValue + "On Air");
                    
                    menuismith.AddChild(new FunctionMenuListNode(menuismith3));
                    
                    keyValue.AddChild(menuismith);

                    // The Mic Live group holds the plain PathLive item and three combined
                    // live-plus-mode items, and it follows Tx Mode in each submenu.
                    if (wrapperLength == EventMenuType.EventDestination)
                    {
                        var scmTimed = FunctionCollectionConditionSet.AttachStub("Mic Live");
                        var nonMaskingChar = new SoftKeyFunctionMenuItem ("Mic Live", "PathLive", scaFactorKey, regVal, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, text2 + ": Mic Live");

                        scmTimed .AddChild ( new FunctionMenuListNode ( nonMaskingChar ) );
                        
                        // The combined items use a different prefix, giving labels such as "Studio
                        // 2: Live&Tx Mode On Air".
                        var valueString = text2 + ": Live&Tx Mode ";
                        
                        var masked = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", scaFactorKey, regVal, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, valueString + "Off");
                        
                        scmTimed.AddChild(new FunctionMenuListNode(masked));
                        
                        var maskedFlagged = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", scaFactorKey, regVal, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, valueString + "Rehearsal");
                        
                        scmTimed.AddChild(new FunctionMenuListNode(maskedFlagged));
                        
                        var maskedFlagged2 = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", scaFactorKey, regVal, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, valueString + "On Air");
                        
                        scmTimed.AddChild(new FunctionMenuListNode(maskedFlagged2));
                        
                        keyValue.AddChild(scmTimed);
                    }

                    // Submenus are attached in the order their kinds and regulars are enumerated.
                    extractTemplate.AddChild(keyValue);
                }
            }
            
            return extractTemplate;
        }
    }
}
