using System.Collections.Generic;
using System.Linq;

namespace Project
{
    /// <summary>
    /// Base class for cue file collection mergers.
    /// </summary>
    internal abstract class XmlFileLoaderEditorSerializer
    {
        /// <summary>
        /// Proxy details for those methods which require them.
        /// </summary>
        private PRIRORA.ProjectLib.ProxyClientDetails parentUri;

        /// <summary>
        /// The abstract method.
        /// </summary>
        /// <param name="parentUri">The binary project item data to evaluate.</param>
        /// <param name="cancelAvailable">The scene name to evaluate.</param>
        /// <returns>Evaluates true/false.</returns>
        protected abstract bool ReplaceBuilder(PRIRORA.ProjectLib.BinaryProjectItemData parentUri, string cancelAvailable);

        
        /// <summary>
        /// Protected, so only subclasses are built; each one sets ProxyDetails itself, because this
        /// constructor leaves it null.
        /// </summary>
        protected XmlFileLoaderEditorSerializer()
        {
            // stub.
        }

        /// <summary>
        /// Gets or sets the Proxy Details.
        /// </summary>
        protected PRIRORA.ProjectLib.ProxyClientDetails ProxyDetails
        {
            get { return parentUri; }
            set { parentUri = value; }
        }

        /// <summary>
        /// Collect the members of <paramref name="parentUri"/> replacing based on the <paramref name="cancelAvailable"/> name.
        /// </summary>
        /// <param name="parentUri">The collection of save set data.</param>
        /// <param name="cancelAvailable">The <see cref="PRIRORA.ProjectLib.ProjectItemStatusData"/> to publish.</param>
        /// <returns>The result of publishing the binary project item data for the specified project item status data. </returns>
        public IEnumerable<PRIRORA.ProjectLib.BinaryProjectItemData> PublishSelection(
            IEnumerable<PRIRORA.ProjectLib.BinaryProjectItemData> parentUri, PRIRORA.ProjectLib.ProjectItemStatusData cancelAvailable)
        {
            //// Search the item list for the items to replace - this is the action of Locate and Restore.
            var replacements =
                parentUri.Where(new StreamCollectionEditorSerializer { parentUri = this, cancelAvailable = cancelAvailable }.PublishSelection)
                    .ToList();

            //// If this is a scene, replace all the snapshots in it, and not just the scene.
            if (cancelAvailable.ItemType == PRIRORA.NetworkTypes.ProjectItemType.Scene)
            {
                //// Get the snapshots by name.
                var snapshotsToReplace =
                    parentUri.Where(new StreamCollectionEditorSerializer { parentUri = this, cancelAvailable = cancelAvailable }.UncheckStream).ToList();

                //// Sort by alphabetically by name to get them in order despite them being ordered as an enum in data.
                snapshotsToReplace =
                    snapshotsToReplace.OrderBy(i => i.ItemName, PRIRORA.UtilsLib.NaturalSortComparer.AscendingCaseSensitive).ToList();

                //// Add them to our list.
                replacements.AddRange(snapshotsToReplace);
            }
            
            //// Return our collection.
            return replacements;
        }

        /// <summary>
        /// Stream Collection Editor Serializer
        /// </summary>
        private sealed class StreamCollectionEditorSerializer
        {
            /// <summary>
            /// Captured state for the predicates below. A new instance is built for each query so
            /// both filters see the same scene and owner.
            /// </summary>
            public XmlFileLoaderEditorSerializer parentUri;
            public PRIRORA.ProjectLib.ProjectItemStatusData cancelAvailable;

            internal bool PublishSelection(PRIRORA.ProjectLib.BinaryProjectItemData parentUri)
            {
                // Passes only the item name to the subclass rule, so each subclass decides alone
                // how the client tag must match.
                return this.parentUri.ReplaceBuilder(parentUri, cancelAvailable.ItemName);
            }

            internal bool UncheckStream(PRIRORA.ProjectLib.BinaryProjectItemData parentUri)
            {
                // A prefix match picks up the scene's snapshots. Equality is excluded so the scene
                // itself, which may already be in the replacements, is not added twice.
                // StartsWith(string) compares using the current culture. For scene "Show" it
                // selects "Show1" and "Show10", but also "Shower".
                return parentUri.ItemName.StartsWith(cancelAvailable.ItemName) && parentUri.ItemName != cancelAvailable.ItemName;
            }
        }
    }
}
