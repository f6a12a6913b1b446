/*
 * Builds and caches a two-branch "Quick Controls" menu from static label tables. EnableServer
 * locks a private object and calls QuotePackage only while the cached node is null. QuotePackage
 * adds a "Routing" branch, made of one subgroup per keywords entry followed by the lastCaption
 * items. It then adds a "Processing" branch, made of one subgroup per timerSet entry followed by
 * the namesPosition items. Every item uses the same fixed arguments (regularity 3, location 5 and
 * no group name), so the tables alone decide the labels and second strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Assigner.Geometry;
using GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.NetworkArgs;
using PRIRORA.UIFramework;

using GroupName = System.String;

using MenuName = System.String;

using KeyName = System.String;

namespace ViewModel
{
    /// <summary>
    /// The tables are static, so all instances share them, but each instance locks and caches its
    /// own tree.
    /// </summary>
    internal sealed class DockingPaneLoaderGroupAttribute : PageInvokerGroupAttribute
    {

        /// <summary>
        /// Per-instance lock; QuotePackage is static and touches no instance state, so only the
        /// cache field needs this guard.
        /// </summary>
        private readonly object variablePosition = new object();
        private MenuListNode firstCancel;
        /// <summary>
        /// This field must stay declared before keywords, because static initializers run in text
        /// order and keywords would otherwise store null for "Input". The first key is fixed once,
        /// when the type initializes, from Options.Options.IsBroadcastFamily.
        /// </summary>
        private static readonly Dictionary<KeyName, MenuName> activePropStore =
            new Dictionary<KeyName, MenuName>
            {
                {
                    Options.Options.IsBroadcastFamily ? "Input Pages" : "Input"
                    ,   "SelectInput"
                },
                {   
                    "Mic Gain"
                    , "SelectInputAndMicGain"
                }
            };
        /// <summary>
        /// Maps a subgroup label to its items; its single entry makes "Input" the only subgroup
        /// under Routing. A duplicate key in any of these initializers would throw while the type
        /// initializes.
        /// </summary>
        private static readonly Dictionary<GroupName, Dictionary<KeyName, MenuName>> keywords = new Dictionary<GroupName, Dictionary<KeyName, MenuName>>
        {
            {
                 "Input"
                , activePropStore
            }
        };
        private static readonly Dictionary<KeyName, MenuName> namesPosition =
            new Dictionary<KeyName, MenuName>
            {
                {
                    "EQ"
                    , "SelectEQ"
                },
                {
                    "Dynamics"
                    , "SelectDynamics"
                },
                {
                    "Pan"
                    , "SelectPanner"
                },
                {
                    "Time"
                    ,"SelectAllPassDelay"
                },
                {
                    "Insert A"
                    , "SelectInsertA"
                },
                {
                    "Insert B"
                    , "SelectInsertB"
                },
                {
                    "Config"
                    , "SelectConfig"
                }
            };
        private static readonly Dictionary<KeyName,MenuName> lastCaption =
            new Dictionary<KeyName, MenuName>
            {
                {
                      "Mute Groups"
                    , "SelectMG"
                },
                {
                         "VCA"
                        , "SelectVCA"
                },
                {
                         "Fader/TB"
                        , "SelectFader"
                },
                {
                         "Master"
                        , "SelectMaster"
                },
                {
                         "Stem"
                        , "SelectStem"
                },
                {
                         "Aux"
                        , "SelectAux"
                }
            };
        /// <summary>
        /// Starts empty; while it stays empty, the Processing branch gets no subgroups, only the
        /// namesPosition items.
        /// </summary>
        private static readonly Dictionary<GroupName, Dictionary<MenuName,string>> timerSet =
            new Dictionary<GroupName, Dictionary<MenuName, string>>();
        /// <summary>
        ///     Top level menu group.
        /// </summary>
        public MenuListNode EnableServer()
        {

            // The check and the build both run under the lock, so callers that arrive together on
            // the first call build the tree once.
            lock (variablePosition)
            {
                if (firstCancel == null)
                {
                    firstCancel = QuotePackage();
                }

                return firstCancel;
            }
        }

        /// <summary>
        /// Builds a fresh tree on each call; EnableServer calls it once per instance. Routing is
        /// filled and attached before Processing is created, so Routing is added first.
        /// </summary>
        private static MenuListNode QuotePackage() 
        {
            MenuListNode quickControls = ExtractAction("Quick Controls");
            MenuListNode routing = ExtractAction("Routing");

            foreach (KeyValuePair<GroupName, Dictionary<KeyName, MenuName>> group in keywords)
            {
                // group.Key becomes the subgroup label, for example "Input", whose items are
                // "Input" or "Input Pages", then "Mic Gain".
                MenuListNode tmp = ExtractAction(group.Key);     
                foreach (KeyValuePair<KeyName, MenuName> entry in group.Value)
                {
                    tmp.AddChild
                    (
                            new FunctionMenuListNode
                            (
                              new SoftKeyFunctionMenuItem
                            (
                              entry.Key
                                , entry.Value
                                , (AssignerRegularity)3
                                , 0
                                , 0
                                , (AssignerFunctionLocation)5
                                , false
                                , null
                                , null
                                , null
                            )
                        )
                    );
                }
                // Each subgroup is attached before the flat lastCaption items, so the subgroups
                // come first under Routing.
                routing.AddChild(tmp);
            }
            foreach (KeyValuePair<KeyName, MenuName> entry in lastCaption)
            {
                routing.AddChild
                (
                    new FunctionMenuListNode
                    (
                      new SoftKeyFunctionMenuItem
                    (
                      entry.Key
                        ,entry.Value
                        , (AssignerRegularity)3
                        , 0
                        , 0
                        , (AssignerFunctionLocation)5
                        , false
                        , null
                        , null
                        , null
                    )
                )
                );
            }
            quickControls.AddChild(routing);
            {
                // Created inside a plain block; the second tmp below is a new variable scoped to
                // its own loop.
                MenuListNode processing = ExtractAction("Processing");
                foreach (KeyValuePair<GroupName, Dictionary<MenuName, string>> group in timerSet)
                {
                    MenuListNode tmp = ExtractAction(group.Key);     
                    foreach (KeyValuePair<MenuName, string> entry in group.Value)
                    {
                        tmp.AddChild
                        (
                            new FunctionMenuListNode
                                (
                                    new SoftKeyFunctionMenuItem
                                    (
                                        entry.Key
                                    , entry.Value
                                    , (AssignerRegularity)3
                                    , 0
                                    , 0
                                    , (AssignerFunctionLocation)5
                                    , false
                                    , null
                                    , null
                                    , null
                                )
                            )
                        );
                    }
                    processing.AddChild(tmp);
                }
                foreach (KeyValuePair<KeyName, MenuName> entry in namesPosition)
                {
                    // Items are added in the dictionary's enumeration order, with the same fixed
                    // arguments as every other item here.
                    processing.AddChild
                    (
                        new FunctionMenuListNode
                        (
                            new SoftKeyFunctionMenuItem
                            (
                                entry.Key
                                , entry.Value
                                , (AssignerRegularity)3
                                , 0
                                , 0
                                , (AssignerFunctionLocation)5
                                , false
                                , null
                                , null
                                , null
                                )
                        )
                    );
                }

                quickControls.AddChild(processing);
                // This is the node EnableServer caches and returns.
                return quickControls;
            }

            
        }
    }
}
