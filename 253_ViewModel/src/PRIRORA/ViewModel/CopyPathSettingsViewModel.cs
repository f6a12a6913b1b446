/*
 * Checks that a source and destination path are valid for copy/paste, removes duplicate auto
 * sections and, if any remain, sends one channel copy command through the event assigner that
 * holds both paths and the sections.
 */
namespace PRIRORA.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes;
    using UIFramework.Assigner;

    public class CopyPathSettingsViewModel : AssignerControlViewModel
    {
        public CopyPathSettingsViewModel()
            : base()
        {
        }

        /// <returns>true if necessary assignments were performed (if valid source, dest, and param group found)</returns>
        public bool PasteSettingsToPath(
            RegularityRegularValueEventArgs source,
            RegularityRegularValueEventArgs dest,
            IEnumerable<AutoSection> autoSections)
        {
            // Both paths are checked before autoSections is enumerated, so an invalid path returns
            // false without reading the sections.
            if (!PathCopyPasteUtils.DescribesValidPathForCopyPaste(source) ||
                !PathCopyPasteUtils.DescribesValidPathForCopyPaste(dest))
            {
                return false;
            }

            // Distinct uses AutoSection's default equality, so a section passed twice is sent
            // once.
            var paramsList = autoSections
                .Distinct()
                .ToList();

            if (paramsList.Count == 0)
            {
                // Without any auto sections for the currently selected mode, there is
                // nothing to copy/paste
                return false;
            }

            // The command gets new argument objects built from each path's Regularity and Regular,
            // not the caller's instances.
            var sourceCopy = new RegularityRegularValueEventArgs(source.Regularity, source.Regular);
            var destCopy = new RegularityRegularValueEventArgs(dest.Regularity, dest.Regular);

            var paramGroupArg = new ChannelCopyParamsValueEventArgs(paramsList);

            EventAssignerControl.Send(new ChannelCopyCmdAssignerArgs(sourceCopy, destCopy, paramGroupArg));

            return true;
        }
    }
}
