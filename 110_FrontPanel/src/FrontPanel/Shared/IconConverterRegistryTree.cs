/*
 * Defines a four-button insert-routing menu under "SelectInsertRouting" on the same enum-driven
 * base as the routing menu. A press on button n selects enum member n-1, RoutingConditions decides
 * which candidates receive a route, and SelectMenu supplies the route directory name, while
 * candidates that fail the condition have their routes freed. There is no QuoteDisk override, so
 * HideMethod yields null and no enabling button rank is passed to the pane.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    public sealed class IconConverterRegistryTree : FormConverterRegistryTree<IconConverterRegistryTree.ConfigRegistryTree>
    {
        /// <summary>
        /// Insert routing point
        /// </summary>
        public enum ConfigRegistryTree
        {
            /// <summary>
            /// Implicit values 0 to 3 must stay in declaration order, because button positions are
            /// cast directly to and from these members, and the member count sets the number of
            /// buttons.
            /// </summary>
            urlList,
            cancelInitialized,
            parentVersion,
            childUrl,
        }

        public IconConverterRegistryTree() { }

        /// <summary>
        /// The A send and return pair is gated by CloseDirectory and the B pair by ReplaceDatabase.
        /// Each member must have an entry, or DisposeTemplate throws on lookup.
        /// </summary>
        private static readonly Dictionary<ConfigRegistryTree, Func<PRIRORA.NetworkTypes.AssignerRegularity, bool>> RoutingConditions = new Dictionary<ConfigRegistryTree, Func<PRIRORA.NetworkTypes.AssignerRegularity, bool>>{
                { ConfigRegistryTree.urlList,     regularity => PRIRORA.UIConfig.ImageEditorStubLoader.CloseDirectory(regularity)},
                { ConfigRegistryTree.cancelInitialized,    regularity => PRIRORA.UIConfig.ImageEditorStubLoader.CloseDirectory(regularity)},
                { ConfigRegistryTree.parentVersion,  regularity => PRIRORA.UIConfig.ImageEditorStubLoader.ReplaceDatabase(regularity)},
                { ConfigRegistryTree.childUrl,  regularity => PRIRORA.UIConfig.ImageEditorStubLoader.ReplaceDatabase(regularity)}, };

        protected override bool CheckMenuItem
        {
            get
            {
                // The pane receives this as AllowNoSelection, so this menu allows no button to be
                // selected.
                return true;
            }
        }

        protected override string DisposeDirectory
        {
            get
            {
                return "SelectInsertRouting";
            }
        }

        protected override string SelectMenu(ConfigRegistryTree routingPoint, PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            switch (routingPoint)
            {
                case ConfigRegistryTree.urlList:
                    // The " A" suffix is added only for candidates that also qualify for the B
                    // routes. For example, the route directory is "Insert Send A Route Names" for
                    // such a candidate and "Insert Send Route Names" otherwise.
                    return "Insert Send" + (PRIRORA.UIConfig.ImageEditorStubLoader.ReplaceDatabase(regularity) ? " A" : "");

                case ConfigRegistryTree.cancelInitialized:
                    return "Insert Return" + (PRIRORA.UIConfig.ImageEditorStubLoader.ReplaceDatabase(regularity) ? " A" : "");

                case ConfigRegistryTree.parentVersion:
                    // The B names take no suffix, because the B routes are only made for
                    // candidates that pass ReplaceDatabase.
                    return "Insert Send B";

                case ConfigRegistryTree.childUrl:
                    return "Insert Return B";

                default:
                    throw new ArgumentOutOfRangeException("routingPoint");
            }
        }

        protected override System.Func<PRIRORA.NetworkTypes.AssignerRegularity, bool> DisposeTemplate(ConfigRegistryTree device)
        {
            return RoutingConditions[device];
        }

        protected override ConfigRegistryTree ProcessSolution(int index)
        {
            return (ConfigRegistryTree)index;
        }

        protected override int CopyBookmark(ConfigRegistryTree alias)
        {
            return (int)alias;
        }
    }
}
