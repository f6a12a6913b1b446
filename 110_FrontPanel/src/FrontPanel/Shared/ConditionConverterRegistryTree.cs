/*
 * Defines a three-button routing menu under the directory "SelectRouting". Each enum member is one
 * button, SelectMenu names the route directory for a press, and RoutingConditions picks which
 * candidates get routed. The generic base counts the buttons from the enum, maps a 1-indexed press
 * through ProcessSolution, and reports CopyBookmark plus one as the rank of the button that
 * enables the menu.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    public sealed class ConditionConverterRegistryTree : FormConverterRegistryTree<ConditionConverterRegistryTree.NetworkTableRegistryTree>
    {
        /// <summary>
        /// Routing point
        /// </summary>
        public enum NetworkTableRegistryTree
        {
            /// <summary>
            /// Members keep their implicit values 0, 1 and 2, because ProcessSolution and
            /// CopyBookmark cast directly between them and button positions, so reordering them
            /// changes which button does what.
            /// </summary>
            urlList,
            cancelInitialized,
            parentVersion,
        }

        public ConditionConverterRegistryTree() { }

        /// <summary>
        /// Every enum member needs an entry here, because DisposeTemplate indexes the dictionary
        /// directly and a missing key throws when that button is pressed.
        /// </summary>
        private static readonly Dictionary<NetworkTableRegistryTree, Func<PRIRORA.NetworkTypes.AssignerRegularity, bool>> RoutingConditions = new Dictionary<NetworkTableRegistryTree, Func<PRIRORA.NetworkTypes.AssignerRegularity, bool>>{
                { NetworkTableRegistryTree.urlList,     regularity => PRIRORA.UIConfig.ImageEditorStubLoader.BuildServer(regularity)},
                { NetworkTableRegistryTree.cancelInitialized,    regularity => PRIRORA.UIConfig.ImageEditorStubLoader.BuildServer(regularity)},
                { NetworkTableRegistryTree.parentVersion,  regularity => PRIRORA.UIConfig.ImageEditorStubLoader.EnableTemplate(regularity)}, };

        protected override NetworkTableRegistryTree? QuoteDisk
        {
            get
            {
                // With parentVersion at value 2, the base HideMethod reports 2 + 1 = 3, so the
                // third button is the one passed to the pane as enabling the menu.
                return NetworkTableRegistryTree.parentVersion;
            }
        }

        protected override string DisposeDirectory
        {
            get
            {
                return "SelectRouting";
            }
        }
        protected override string SelectMenu(NetworkTableRegistryTree routingPoint, PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            switch (routingPoint)
            {
                case NetworkTableRegistryTree.urlList:
                    return "Input A";

                case NetworkTableRegistryTree.cancelInitialized:
                    return "Input B";

                case NetworkTableRegistryTree.parentVersion:
                    // The label also depends on the candidate, so one press can give "TB Out Route
                    // Names" for some candidates and "Output Route Names" for others.
                    return PRIRORA.UIConfig.ImageEditorStubLoader.NavigateVector(regularity) ? "TB Out" : "Output";

                default:
                    throw new ArgumentOutOfRangeException("routingPoint");
            }
        }

        protected override System.Func<PRIRORA.NetworkTypes.AssignerRegularity, bool> DisposeTemplate(NetworkTableRegistryTree device)
        {
            return RoutingConditions[device];
        }

        protected override NetworkTableRegistryTree ProcessSolution(int index)
        {
            return (NetworkTableRegistryTree)index;
        }

        protected override int CopyBookmark(NetworkTableRegistryTree alias)
        {
            return (int)alias;
        }
    }
}
