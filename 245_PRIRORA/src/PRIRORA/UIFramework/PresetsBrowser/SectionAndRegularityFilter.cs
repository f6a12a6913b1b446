using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PresetAssignerArgs;

namespace PRIRORA.UIFramework.PresetsBrowser
{
    /// <summary>
    /// Filter to filters the filesystem items by a <see cref="PRIRORA.NetworkTypes.PresetUISection"/>
    /// and a <see cref="PRIRORA.NetworkTypes.AssignerRegularity"/>
    /// </summary>
    public class SectionAndRegularityFilter : IFileSystemTreeNodeFilter
    {
        /// <summary>
        /// Both fields hold enum default values until a setter is called.
        /// </summary>
        private AssignerRegularity regularityFilter;
        private PresetUISection sectionFilter;

        /// <summary>
        /// Initializes a new instance with the default filter values
        /// </summary>
        public SectionAndRegularityFilter()
        {
        }

        /// <summary>
        /// Event raised when filter criterion changed so that the items must be re-filtered
        /// </summary>
        public event EventHandler FilterParametersChanged;

        /// <summary>
        /// Filters the given collection: directories are always kept, files only if their preset metadata
        /// is compatible with the current section and regularity filter
        /// </summary>
        /// <param name="theNodes">The initial set of nodes to filter</param>
        /// <returns>The directories and the compatible preset files</returns>
        public IEnumerable<FileSystemNodeViewModel> GetFilteredNodes(IEnumerable<FileSystemNodeViewModel> theNodes)
        {
            var theList = new List<FileSystemNodeViewModel>();
            // A null argument throws here, and a node's Metadata is dereferenced without a null
            // check.
            foreach (var node in theNodes)
            {
                // Directories bypass the filter so navigation into any folder stays possible.
                if (node.IsDir)
                {
                    theList.Add(node);
                }
                else
                {
                    // Files without preset metadata of this type are excluded.
                    var presetMetadata = node.Metadata.OriginalMetadata as PathPresetFileMetadata;
                    if (presetMetadata != null &&
                        PresetUISectionDisplayUtils.PresetDataIsCompatible(presetMetadata, sectionFilter,
                            regularityFilter))
                        theList.Add(node);
                }
            }
            return theList;
        }

        /// <summary>
        /// Sets the regularity parameter to filter presets by <see cref="PRIRORA.NetworkTypes.AssignerRegularity"/>
        /// </summary>
        /// <param name="regularity">Preset is compatible if it's <see cref="PRIRORA.NetworkTypes.AssignerRegularity"/> either
        /// matches the given <paramref name="regularity"/> or
        /// <see cref="PRIRORA.NetworkTypes.AssignerRegularity.None"/> or <see cref="PRIRORA.NetworkTypes.AssignerRegularity.EveryDay"/></param>
        public void SetRegularityFilter(AssignerRegularity regularity)
        {
            regularityFilter = regularity;
            // Subscribers are notified even when the value is unchanged.
            OnFilterParametersChanged();
        }

        /// <summary>
        /// Sets the <see cref="PRIRORA.NetworkTypes.PresetUISection"/>-based filter
        /// </summary>
        /// <param name="section">A <see cref="PRIRORA.NetworkTypes.PresetUISection"/> to filter by.
        /// See <see cref="PRIRORA.NetworkTypes.PresetUISectionDisplayUtils.PresetDataIsCompatible"/>
        /// on how presets are compared to the bunch of flags in this argument</param>
        public void SetSectionFilter(PresetUISection section)
        {
            sectionFilter = section;
            OnFilterParametersChanged();
        }
        
        private void OnFilterParametersChanged()
        {
            // The null-conditional call makes raising safe when no handler is attached.
            FilterParametersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
