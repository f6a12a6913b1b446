/*
 * Builds and caches the "Quick Controls" menu tree, whose Routing and Processing branches are
 * generated from static label-to-command dictionaries. On its first call, CopyStore builds the
 * tree through PrintView, then returns the same node on later calls. The lock means concurrent
 * first calls build the tree only once. Every generated item targets channel regulars, passes zero
 * for both numeric arguments and uses the automation-functions location, so only the label and the
 * command string vary between entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal sealed class IconTypeReferenceToken : ConditionEditorReferenceToken
    {
        private readonly object idCollection = new object();

        public IconTypeReferenceToken()
        {
        }

        private MenuListNode rootOptions;

        /// <summary>
        /// Returns the one cached node, so a caller that modifies it changes what every later
        /// caller receives.
        /// </summary>
        public MenuListNode CopyStore()
        {
            lock (idCollection)
            {
                if (null == rootOptions)
                    rootOptions = PrintView();
                return rootOptions;
            }
        }

        private static readonly Dictionary<string, string> firstFilter = new Dictionary<string, string>
        {
            { "Mute Groups", "SelectMG" },
            { "VCA", "SelectVCA" },
            { "Master", "SelectMaster" },
            { "Stem", "SelectStem" },
            { "Aux", "SelectAux" }
        };

        /// <summary>
        /// The first key is chosen from IsBroadcastFamily once, when the static fields are
        /// initialised, and its command stays SelectInput either way. The sub-branch itself is
        /// titled Input in both cases, because that title comes from rootData.
        /// </summary>
        private static readonly Dictionary<string, string> valuesSet = new Dictionary<string, string>
        {
            { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
            { "Mic Gain", "SelectInputAndMicGain" }
        };

        private static readonly Dictionary<string, string> parentLine = new Dictionary<string, string>
        {
            { "Fader/TB", "SelectFader" },
            { "Talkback", "SelectFaderAndTalkback" }
        };

        /// <summary>
        /// Maps each Routing sub-branch title to the dictionary of items placed under it, and
        /// PrintView turns each pair into a nested node.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames",
            MessageId = "routingModes")]
        private static readonly Dictionary<string, Dictionary<string, string>> rootData =
            new Dictionary<string, Dictionary<string, string>>
            {
                { "Input", valuesSet },
                { "Fader/TB", parentLine },
            };

        private static readonly Dictionary<string, string> versionHeader = new Dictionary<string, string>
        {
            {"EQ", "SelectEQ" },
            {"Dynamics", "SelectDynamics" },
            {"Pan", "SelectPanner" },
            {"Time", "SelectAllPassDelay" },
            {"Insert A", "SelectInsertA" },
            {"Insert B", "SelectInsertB" },
            {"Config", "SelectConfig" }
        };

        private static readonly Dictionary<string, Dictionary<string, string>> containerID =
            new Dictionary<string, Dictionary<string, string>>();
        
        private static MenuListNode PrintView()
        {
            var node = SaveIcon("Quick Controls");
            var routingModes = SaveIcon("Routing");
            // The nested dictionaries are handled first, so Routing holds the Input and Fader/TB
            // sub-branches before the flat firstFilter items such as VCA and Aux.
            foreach (var dictionary in rootData)
            {
                var node2 = SaveIcon(dictionary.Key);
                foreach (var dangerZone in dictionary.Value)
                {
                    node2.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(dangerZone.Key, dangerZone.Value,
                        AssignerRegularity.ChannelRegulars, 0, 0, AssignerFunctionLocation.AutomationFunctions)));
                }
                routingModes.AddChild(node2);
            }
            foreach (var checkValue in firstFilter)
            {
                routingModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(checkValue.Key,
                    checkValue.Value, AssignerRegularity.ChannelRegulars, 0, 0,
                    AssignerFunctionLocation.AutomationFunctions)));
            }
            node.AddChild(routingModes);
            var value = SaveIcon("Processing");
            #region processing
            foreach (var set in containerID)
            {
                var containerItem = SaveIcon(set.Key);
                foreach (var fadeOut in set.Value)
                {
                    containerItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(fadeOut.Key,
                        fadeOut.Value, AssignerRegularity.ChannelRegulars, 0, 0,
                        AssignerFunctionLocation.AutomationFunctions)));
                }
                value.AddChild(containerItem);
            }
            // The versionHeader entries sit directly under Processing rather than in sub-branches.
            foreach (var thisCompletedTag in versionHeader)
            {
                value.AddChild(
                    new FunctionMenuListNode(new SoftKeyFunctionMenuItem(thisCompletedTag.Key, thisCompletedTag.Value,
                        AssignerRegularity.ChannelRegulars, 0, 0, AssignerFunctionLocation.AutomationFunctions)));
            }
            node.AddChild(value);
            // This item sits inside the processing region but is added to the top-level Quick
            // Controls node, not to Processing. It appears only when the options report path
            // events.
            if (Options.Options.HasPathEvents)
            {
                node.AddChild(
                    new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Path Event Controls", "SelectPathEvents",
                        AssignerRegularity.ChannelRegulars, 0, 0, AssignerFunctionLocation.AutomationFunctions)));
            }
            #endregion
            return node;
        }
    }
}
