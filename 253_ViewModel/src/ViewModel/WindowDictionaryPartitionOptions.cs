/*
 * Builds and caches the "Monitor Functions" menu, with one Main Monitor node per mains-and-studio
 * index and one Studio Monitor node per studio-only index. On first access under a lock, the
 * MonitorFunctionsBranch getter calls CloseTextFile, which fills the dataHandle field; the getter
 * returns that same node from then on. CloseTextFile uses DisablePlugin and ToggleAspect for each
 * main monitor's external-source submenus and UpdateEditor for each studio monitor's source
 * submenu, and all three split 24 numbered sources into four groups of six. Every item carries its
 * monitor index and the monitor's label.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class WindowDictionaryPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Lock object that serialises the first build of dataHandle.
        /// </summary>
        private readonly Object nameCount = new object();
        /// <summary>
        /// Cached tree root; it stays null until CloseTextFile assigns it.
        /// </summary>
        private MenuListNode dataHandle;

        public WindowDictionaryPartitionOptions()
            : base()
        {
        }

        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                lock ( nameCount )
                {
                    if ( dataHandle == null )
                    {
                        // CloseTextFile returns nothing and assigns dataHandle itself, so the
                        // getter reads the field again after the call.
                        CloseTextFile();
                    }

                    return dataHandle;
                }
            }
        }

        /// <summary>
        /// Builds the "Ext{n}" node for external input n = optionsCache on monitor parentLock:
        /// first a direct item selecting that external input as the main monitor source, then four
        /// grouped submenus of per-source select items.
        /// </summary>
        private MenuListNode DisablePlugin( String activeSession, int parentLock, int optionsCache )
        {
            MenuListNode DisableNode = DisposeAssembly( "Ext" + optionsCache.ToString() );

            SoftKeyFunctionMenuItem DisableItem = new SoftKeyFunctionMenuItem( "Ext" + optionsCache.ToString(), "MonitorSectionMainMonitorSource.Ext" + optionsCache.ToString(),
                AssignerRegularity.MainsAndStudio, parentLock, 0, AssignerFunctionLocation.HardKeyOnly, true, activeSession );
            DisableNode.AddChild( new FunctionMenuListNode( DisableItem ) );

            for ( int i = 0; i < 4; i++ )
            {
                // The groups cover sources 1-6, 7-12, 13-18 and 19-24; for i = 2, firstSource = 2
                // * 6 + 1 = 13 and lastSource = 18.
                int firstSource = ( i * 6 ) + 1;
                int lastSource = firstSource + 5;
                MenuListNode sourceMap = DisposeAssembly( "Ext" + optionsCache.ToString() + ": " + firstSource.ToString() + "-" + lastSource.ToString() );
                {
                    for ( int ii = firstSource; ii <= lastSource; ii++ )
                    {
                        // Each source's number goes into the function name, so Ext2 source 7 is
                        // "MonitorSectionExternal2Select.7", with 0 as the fifth argument.
                        SoftKeyFunctionMenuItem SourceItem = new SoftKeyFunctionMenuItem( "Ext" + optionsCache.ToString() + ": " + ii.ToString(), "MonitorSectionExternal"
                        + ( optionsCache.ToString() ) + "Select." + ii.ToString(), AssignerRegularity.MainsAndStudio, parentLock, 0,
                        AssignerFunctionLocation.HardKeyOnly, true, activeSession );
                        sourceMap.AddChild( new FunctionMenuListNode( SourceItem ) );
                    }
                }

                DisableNode.AddChild( sourceMap );
            }

            return DisableNode;
        }

        /// <summary>
        /// Builds the "Ext{n} Sum" node for monitor parentLock, using the same four six-source
        /// groups, labelled "Sum: 1-6" and so on.
        /// </summary>
        private MenuListNode ToggleAspect( String activeSession, int parentLock, int optionsCache )
        {
            MenuListNode SumNode = DisposeAssembly( "Ext" + optionsCache.ToString() + " Sum" );

            for ( int i = 0; i < 4; i++ )
            {
                int firstSource = ( i * 6 ) + 1;
                int lastSource = firstSource + 5;
                MenuListNode sumMap = DisposeAssembly( "Sum: " + firstSource.ToString() + "-" + lastSource.ToString() );

                for ( int ii = firstSource; ii <= lastSource; ii++ )
                {
                    // Unlike DisablePlugin's items, all 24 items here share one function name and
                    // differ only in the fifth argument, a zero-based index: source 7 passes ii -
                    // 1 = 6. The trailing label appends " Ext{n}" to the monitor label, and a
                    // further null argument follows.
                    SoftKeyFunctionMenuItem SumItem = new SoftKeyFunctionMenuItem( "Sum: " + ii.ToString(), "MonitorSectionExt" + optionsCache.ToString() + "SumSelect",
                    AssignerRegularity.MainsAndStudio, parentLock, ii - 1, AssignerFunctionLocation.HardKeyOnly, true, activeSession + " Ext" + optionsCache.ToString(), null );
                    sumMap.AddChild( new FunctionMenuListNode( SumItem ) );
                }

                SumNode.AddChild( sumMap );
            }

            return SumNode;
        }

        /// <summary>
        /// Builds the studio monitor's "Source" node of four six-source groups; unlike the two Ext
        /// builders, its items use StudioOnly regularity.
        /// </summary>
        private MenuListNode UpdateEditor( String activeSession, int parentLock )
        {
            MenuListNode sourceBranch = DisposeAssembly( "Source" );

            for ( int i = 0; i < 4; i++ )
            {
                int firstSource = ( i * 6 ) + 1;
                int lastSource = firstSource + 5;
                MenuListNode sourceMap = DisposeAssembly( "Source: " + firstSource.ToString() + "-" + lastSource.ToString() );

                for ( int ii = firstSource; ii <= lastSource; ii++ )
                {
                    // For example, source 19 maps to the function
                    // "StudioMonitorMonitorSourceSelect.19".
                    SoftKeyFunctionMenuItem SourceItem = new SoftKeyFunctionMenuItem( "Source: " + ii.ToString(), "StudioMonitorMonitorSourceSelect." + ii.ToString(),
                    AssignerRegularity.StudioOnly, parentLock, 0, AssignerFunctionLocation.HardKeyOnly, true, activeSession );
                    sourceMap.AddChild( new FunctionMenuListNode( SourceItem ) );
                }

                sourceBranch.AddChild( sourceMap );
            }

            return sourceBranch;
        }

        /// <summary>
        /// Fills dataHandle only once; this null check repeats the getter's, so a second call does
        /// nothing, and the getter makes the call inside its lock.
        /// </summary>
        private void CloseTextFile()
        {
            if ( dataHandle == null )
            {
                // The root node is assigned first, and each monitor node is appended to it as the
                // loops run.
                dataHandle = DisposeAssembly( "Monitor Functions" );

                /* MAIN MONITOR */
                foreach ( int i in AssignerRegularityHelper.AllRegulars( AssignerRegularity.MainsAndStudio ) )
                {
                    String preference = "Main Monitor " + i.ToString();
                    MenuListNode mainMonitorObject = DisposeAssembly( preference );

                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem( "Cut", "MonitorSectionMainCutState", AssignerRegularity.MainsAndStudio,
                    i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( cutItem ) );

                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem( "Dim", "MonitorSectionMainDimState", AssignerRegularity.MainsAndStudio,
                    i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( dimItem ) );

                    // Each main monitor gets both external inputs, Ext1 then Ext2, built with that
                    // monitor's own index.
                    mainMonitorObject.AddChild( DisablePlugin( preference, i, 1 ) );
                    mainMonitorObject.AddChild( DisablePlugin( preference, i, 2 ) );

                    // Only the lowest mains-and-studio index, as reported by
                    // AssignerRegularityHelper.Min, gets the Ext1 Sum submenu.
                    if ( i == AssignerRegularityHelper.Min( AssignerRegularity.MainsAndStudio ) )
                    {
                        mainMonitorObject.AddChild( ToggleAspect( preference, i, 1 ) );
                    }
                                        
                    SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem( "Insert A", "MonitorSectionMainInsertA", AssignerRegularity.MainsAndStudio, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( insertAItem ) );

                    SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem( "Insert B", "MonitorSectionMainInsertB", AssignerRegularity.MainsAndStudio, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( insertBItem ) );
                                
                    SoftKeyFunctionMenuItem altExpandedItem = new SoftKeyFunctionMenuItem( "Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.MainsAndStudio, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( altExpandedItem ) );

                    SoftKeyFunctionMenuItem altInputItem = new SoftKeyFunctionMenuItem( "Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.MainsAndStudio, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( altInputItem ) );
                                                            
                    if ( i == AssignerRegularityHelper.Min( AssignerRegularity.MainsAndStudio ) )
                    {
                        // This item is also limited to the lowest index, and it passes 1 as the
                        // fifth argument where the surrounding items pass 0.
                        SoftKeyFunctionMenuItem extOneSum = new SoftKeyFunctionMenuItem( "Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.MainsAndStudio, i, 1, AssignerFunctionLocation.HardKeyOnly, true, preference );
                        mainMonitorObject.AddChild( new FunctionMenuListNode( extOneSum ) );
                    }
                                        
                    SoftKeyFunctionMenuItem recallLevelMainItem = new SoftKeyFunctionMenuItem( "Recall Main Level Preset", "MonitorSectionMainLevel.RecallPresetLevel", AssignerRegularity.MainsAndStudio, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( recallLevelMainItem ) );

                    SoftKeyFunctionMenuItem recallLevelAltItem = new SoftKeyFunctionMenuItem( "Recall Alt Trim Level Preset", "MonitorSectionAltTrim.RecallPresetLevel", AssignerRegularity.MainsAndStudio, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    mainMonitorObject.AddChild( new FunctionMenuListNode( recallLevelAltItem ) );

                    dataHandle.AddChild( mainMonitorObject );
                }

                /* STUDIO MONITOR */
                foreach ( int i in AssignerRegularityHelper.AllRegulars( AssignerRegularity.StudioOnly ) )
                {
                    String preference = "Studio Monitor " + i.ToString();
                    MenuListNode studioMonitorObject = DisposeAssembly( preference );

                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem( "Cut", "StudioMonitorCutState", AssignerRegularity.StudioOnly,
                    i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    studioMonitorObject.AddChild( new FunctionMenuListNode( cutItem ) );

                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem( "Dim", "StudioMonitorDimState", AssignerRegularity.StudioOnly,
                    i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    studioMonitorObject.AddChild( new FunctionMenuListNode( dimItem ) );

                    SoftKeyFunctionMenuItem talkbackItem = new SoftKeyFunctionMenuItem( "Talkback", "StudioMonitorTalkbackState", AssignerRegularity.StudioOnly, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    studioMonitorObject.AddChild( new FunctionMenuListNode( talkbackItem ) );

                    SoftKeyFunctionMenuItem soloItem = new SoftKeyFunctionMenuItem( "Solo", "StudioMonitorSoloState", AssignerRegularity.StudioOnly, i, 0, AssignerFunctionLocation.HardKeyOnly, true, preference );
                    studioMonitorObject.AddChild( new FunctionMenuListNode( soloItem ) );

                    studioMonitorObject.AddChild( UpdateEditor( preference, i ) );

                    dataHandle.AddChild( studioMonitorObject );
                }
            }
        }
    }
}
