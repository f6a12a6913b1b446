/*
 * Supplies a "Quick Controls" menu tree that is built once and cached, whose leaves are
 * console-key functions on the panel regularity. Static label-to-function tables drive the build.
 * Tables held inside nameInstance and dataList become nested sub-branches under Routing and
 * Processing, and the flat tables become leaves placed directly under those branches. QuoteView
 * builds the tree under a lock through the static Reduce and hands the same instance to every
 * later caller.
 */
using System.Collections.Generic;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class MenuItemSetMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Guards the check-and-build in QuoteView so that two concurrent first calls cannot both
        /// run Reduce and return different trees.
        /// </summary>
        readonly object activeCancel = new object();
        /// <summary>
        /// Each label here becomes a leaf added directly under Routing, after any nested
        /// sub-branches from nameInstance.
        /// </summary>
        static readonly Dictionary<string, string> nextHandler = new Dictionary<string, string>()
            { {"Mute Groups", "SelectMG"}, {"VCA", "SelectVCA"},
              {"Fader/TB", "SelectFader"}, {"Master", "SelectMaster"},
              {"Stem", "SelectStem"}, {"Aux", "SelectAux"} };
        /// <summary>
        /// The first label is chosen once, when the static fields initialise: "Input Pages" on the
        /// broadcast family, otherwise "Input", and both map to SelectInput. Static initialisers
        /// run in text order, so this field must stay above nameInstance, which would otherwise
        /// capture null.
        /// </summary>
        static readonly Dictionary<string, string> nodeID = new Dictionary<string, string>()
            { {Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput"}, {"Mic Gain", "SelectInputAndMicGain"} };
        static readonly Dictionary<string, Dictionary<string, string>> nameInstance = new Dictionary<string, Dictionary<string, string>>()
        {
            {"Input", nodeID},
        };
        /// <summary>
        /// These leaves go directly under Processing, after any nested sub-branches built from
        /// dataList.
        /// </summary>
        static readonly Dictionary<string, string> idList = new Dictionary<string, string>()
            { {"EQ", "SelectEQ"}, {"Dynamics", "SelectDynamics"},
              {"Pan", "SelectPanner"}, {"Time", "SelectAllPassDelay"},
              {"Insert A", "SelectInsertA"}, {"Insert B", "SelectInsertB"},
              {"Config", "SelectConfig"} };
        static readonly Dictionary<string, Dictionary<string, string>> dataList = new Dictionary<string, Dictionary<string, string>>()
        {

        };

        public MenuListNode QuoteView()
        {
            lock (this.activeCancel)
            {
                // Null only until the first call. Nothing resets it, so every later call returns
                // the same tree object.
                if (this.fontPosition == null)
                {
                    this.fontPosition = MenuItemSetMemoryResolver.Reduce();
                }

                return this.fontPosition;
            }
        }
        MenuListNode fontPosition;

        /// <summary>
        /// Nested sub-branches are attached before the flat leaves in both Routing and Processing,
        /// and Routing is added to the root before Processing; this sets the order in which
        /// children are added. Every leaf uses the panel regularity, zero for both numeric
        /// arguments and the console-key location.
        /// </summary>
        static MenuListNode Reduce()
        {
            var quickControlsBranch = DisposeBitmap("Quick Controls");
            var routingBranch = DisposeBitmap("Routing");

            foreach (var inputRegulars in nameInstance)
            {
                var regularsBranch = DisposeBitmap(inputRegulars.Key);
                foreach (var kvp in inputRegulars.Value)
                {
                    regularsBranch.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            kvp.Key,
                            kvp.Value,
                            AssignerRegularity.Panel,
                            0,
                            0,
                            AssignerFunctionLocation.ConsoleKey)));
                }
                routingBranch.AddChild(regularsBranch);
            }

            foreach (var inputKvp in nextHandler)
            {
                routingBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        inputKvp.Key,
                        inputKvp.Value,
                        AssignerRegularity.Panel,
                        0,
                        0,
                        AssignerFunctionLocation.ConsoleKey)));
            }

            quickControlsBranch.AddChild(routingBranch);

            var processingBranch = DisposeBitmap("Processing");

            foreach (var monitorRegulars in dataList)
            {
                var regularsBranch = DisposeBitmap(monitorRegulars.Key);
                foreach (var kvp in monitorRegulars.Value)
                {
                    regularsBranch.AddChild(new FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem(
                            kvp.Key,
                            kvp.Value,
                            AssignerRegularity.Panel,
                            0,
                            0,
                            AssignerFunctionLocation.ConsoleKey)));
                }
                processingBranch.AddChild(regularsBranch);
            }

            foreach (var monitorKvp in idList)
            {
                processingBranch.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        monitorKvp.Key,
                        monitorKvp.Value,
                        AssignerRegularity.Panel,
                        0,
                        0,
                        AssignerFunctionLocation.ConsoleKey)));
            }

            quickControlsBranch.AddChild(processingBranch);

            return quickControlsBranch;
        }
    }
}
