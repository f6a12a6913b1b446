/*
 * Builds the long and short display names for a name function. It chooses between the function's
 * own edited name, its master's name and the defaults, then attaches the format component label.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    /// <summary>
    /// Provides a standard name display
    /// </summary>
    public static class StandardNameDisplay
    {
        /// <summary>
        /// Generate Name Display Value Event Args from passed Name Display Parmeters
        /// </summary>
        public static NameDisplayValueEventArgs GenerateNameDisplayValueEventArgs(NameDisplayParameters dispParams)
        {
            // Only slave regularities look up a single master. A missing master, or one without a
            // current name, leaves controlMaster null.
            var nameDisplayMaster = dispParams.IsSlaveRegularity ? dispParams.NameGenericFunction.GetSingleMaster() : null;
            var controlMaster = (nameDisplayMaster == null) ? null : nameDisplayMaster.CurrentName;
            string longName;
            string shortName;
            // An edited own name always wins. With default status, no master gives the defaults,
            // and a user-edited master name is copied. Any other master status uses the passed
            // master names. For example, a default-status slave whose master the user renamed
            // "Vox" shows "Vox" as long and short name.
            if (dispParams.CurrentDisplayVal.LongNameEditStatus == NameEditStatus.Default)
            {
                if (controlMaster == null)
                {
                    longName = dispParams.DefaultLongName;
                    shortName = dispParams.DefaultShortName;
                }
                else if (controlMaster.LongNameEditStatus == NameEditStatus.User)
                {
                    longName = controlMaster.LongName;
                    shortName = longName;
                }
                else
                {
                    longName = dispParams.MasterLongName;
                    shortName = dispParams.MasterShortName;
                }
            }
            else
            {
                longName = dispParams.CurrentDisplayVal.LongName;
                // For user-edited names the long name also serves as the short name.
                shortName = longName;
            }
            // Both statuses take the function's own long-name edit status, even when the names
            // came from the master or the defaults.
            var status = dispParams.CurrentDisplayVal.LongNameEditStatus;
            NameDisplayValueEventArgs nameDisplay = new NameDisplayValueEventArgs(status, longName, status, shortName);
            // This follows the same rule as NameDisplayFactory.GetFormatCompString: "-" when the
            // component is missing, and empty for non-slaves or when the info is absent.
            String formatCompString = "";
            if (dispParams.IsSlaveRegularity && dispParams.NameGenericFunction.ContainingNameBlock.FormatComponentInfo != null)
            {
                var dockingPaneAttribute =
                    dispParams.NameGenericFunction.ContainingNameBlock.FormatComponentInfo.GetFormatComponent();
                formatCompString = (dockingPaneAttribute != null) ? dockingPaneAttribute.Label : "-";
            }
            nameDisplay.FormatCompString = formatCompString;
            return nameDisplay;
        }
    }
}
