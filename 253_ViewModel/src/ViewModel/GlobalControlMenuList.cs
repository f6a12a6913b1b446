/*
 * Builds and caches the front-panel "Quick Controls" menu, with Routing and Processing branches
 * filled from static label-to-function tables and an optional Path Event Controls item.
 * GetFrontPanelBranch builds the tree under a lock on its first call and returns the same cached
 * node on every later call. Every item is a per-console, front-panel function taken from a
 * dictionary entry whose key is the label and whose value is the function name.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class GlobalControlMenuList : FileAttributePartitionOptions
    {
        /// <summary>
        /// Lock object guarding the lazy creation of sessionMap, so concurrent first calls build
        /// the tree only once.
        /// </summary>
        private readonly Object nameCount = new object();
        /// <summary>
        /// Cached root; it stays null until the first GetFrontPanelBranch call assigns it.
        /// </summary>
        private MenuListNode sessionMap;

        public GlobalControlMenuList()
            : base()
        {
        }

        #region Private Members

        /// <summary>
        /// Label-to-function entries added directly under Routing, after its submenus.
        /// </summary>
        private static readonly Dictionary<String, String> firstKeywords = new Dictionary<String, String>
        {
            { "Mute Groups", "SelectMG" },
            { "VCA", "SelectVCA" },
            { "Master", "SelectMaster" },
            { "Stem", "SelectStem" },
            { "Aux", "SelectAux" },
        };

        /// <summary>
        /// The Input label depends on Options.Options.IsBroadcastFamily, which is read once when
        /// the static fields initialize, so a later change to that flag does not rename the label.
        /// </summary>
        private static readonly Dictionary<String, String> managerID = new Dictionary<String, String>
        {
            { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
            { "Mic Gain", "SelectInputAndMicGain" },
        };

        private static readonly Dictionary<String, String> versionToken = new Dictionary<String, String>
        {
            { "Fader/TB", "SelectFader" },
            { "Talkback", "SelectFaderAndTalkback" },
        };

        /// <summary>
        /// Maps submenu labels to their item tables. This field must stay after managerID and
        /// versionToken because static initializers run in textual order, and placing it above them
        /// would store null tables.
        /// </summary>
        private static readonly Dictionary<String, Dictionary<String, String>> activePath = new Dictionary<String, Dictionary<String, String>>
        {
            { "Input", managerID },
            { "Fader/TB", versionToken }
        };

        /// <summary>
        /// Items added directly under Processing, after any submenus built from sessionHandle.
        /// </summary>
        private static readonly Dictionary<String, String> currentHandler = new Dictionary<String, String>
        {
            { "EQ", "SelectEQ" },
            { "Dynamics", "SelectDynamics" },
            { "Pan", "SelectPanner" },
            { "Time", "SelectAllPassDelay" },
            { "Insert A", "SelectInsertA" },
            { "Insert B", "SelectInsertB" },
            { "Config", "SelectConfig" },
        };

        /// <summary>
        /// Submenu tables for Processing; it has no entries, so Processing gets no submenus while
        /// it stays empty.
        /// </summary>
        private static readonly Dictionary<String, Dictionary<String, String>> sessionHandle = new Dictionary<String, Dictionary<String, String>>
        {
        };

        #endregion

        public MenuListNode GetFrontPanelBranch()
        {            
            // The return also sits inside the lock, so a caller gets either null-then-built or the
            // cached node, and the tree is fully built before it is assigned.
            lock ( nameCount )
            {
                if ( sessionMap == null )
                {
                    sessionMap = SortStream();
                }
                
                return sessionMap;
            }
        }

        #region Private Methods

        /// <summary>
        /// Static, so it reads only the static tables and the Options flags; each call returns a
        /// new tree, and only GetFrontPanelBranch caches one.
        /// </summary>
        private static MenuListNode SortStream()
        {
            /* QUICK CONTROLS */
            {
                MenuListNode quickControlsMenuItem = DisposeAssembly( "Quick Controls" );

                /* ROUTING */
                {
                    MenuListNode routingMenuItem = DisposeAssembly( "Routing" );
                    foreach ( KeyValuePair<String, Dictionary<String, String>> entryRouting in activePath )
                    {
                        MenuListNode routingSubMenu = DisposeAssembly( entryRouting.Key );
                        foreach ( KeyValuePair<String, String> routingEntry in entryRouting.Value )
                        {
                            routingSubMenu.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( routingEntry.Key, routingEntry.Value, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false )));
                        }

                        routingMenuItem.AddChild( routingSubMenu );
                    }
                    
                    foreach ( KeyValuePair<String, String> entryFirst in firstKeywords )
                    {
                        routingMenuItem.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( entryFirst.Key, entryFirst.Value, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false )));
                    }

                    quickControlsMenuItem.AddChild( routingMenuItem );
                }
                
                /* PROCESSING */
                {
                    MenuListNode processingMenuItem = DisposeAssembly( "Processing" );
                    foreach ( KeyValuePair<String, Dictionary<String, String>> entry in sessionHandle )
                    {
                        MenuListNode subMenu = DisposeAssembly( entry.Key );
                        foreach ( KeyValuePair<String, String> processingEntry in entry.Value )
                        {
                            subMenu.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( processingEntry.Key, processingEntry.Value, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false )));
                        }
                        processingMenuItem.AddChild( subMenu );
                    }
                    
                    foreach ( KeyValuePair<String, String> entryCurrent in currentHandler )
                    {
                        processingMenuItem.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( entryCurrent.Key, entryCurrent.Value, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false )));
                    }
                    quickControlsMenuItem.AddChild( processingMenuItem );
                }
                
                // HasPathEvents is read only while the tree is built, so once the tree is cached,
                // a change to that flag does not affect the returned tree.
                if ( Options.Options.HasPathEvents )
                {
                    quickControlsMenuItem.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Path Event Controls", "SelectPathEvents", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel, false ) ) );
                }
                
                return quickControlsMenuItem;
            }
        }

        #endregion
    }
}
