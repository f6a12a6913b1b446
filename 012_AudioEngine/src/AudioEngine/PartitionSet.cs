/*
 * Wires together the firmware-update parts for external cards and turns update status messages
 * into progress popups. The constructor creates the version data builder and the updater, then the
 * PathTable, which takes update requests from displays and listens to updater events. Finally it
 * registers OnUpdateStatus for message 75. Each accepted status message holds a BookmarkSet code
 * followed by a progress value. Known codes become a popup text plus a flag that says whether the
 * update is still running. When a code ends the update, the shared ActivityDictionary.urlList
 * counter is decremented. RebuildImage moves that counter from 0 to 1 to claim the single update
 * slot, so decrementing it lets a new update start.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    public sealed class PartitionSet
    {
        private readonly PathTable updateFunction;
        private readonly MenuItemConverter updater;
        private readonly EditorTable versionDataBuilder;

        private readonly OptionsSerializer settings;


        public PartitionSet(OptionsSerializer settings, CommandService dspSettings)
        {
            this.settings = settings;
            this.versionDataBuilder = new EditorTable();
            // The updater must exist before the PathTable, because the PathTable constructor
            // subscribes to its events and reads its update availability.
            this.updater = new MenuItemConverter(this.settings, dspSettings);
            this.updateFunction = new PathTable(this.updater);
            // The handler is registered last, so updateFunction is already set when the first
            // status message arrives.
            this.settings.RemoveResource(75, OnUpdateStatus);
        }

        internal MenuItemConverter UnregisterEditor
        {
            get { return this.updater; }
        }


        public IBuildsFirmwareVersionData InsertPane
        {
            get { return this.versionDataBuilder; }
        }

        private void OnUpdateStatus(OptionsCollection message)
        {
            if (this.settings.FormatDomain(message.DeleteToolbox))
            {
                // Fields are read in wire order: the status code first, then the progress value.
                var code = (BookmarkSet) message.RemoveResource();
                var progress = message.RemoveResource();
                string msg;
                bool isUpdating = true;
                switch (code)
                {
                    case BookmarkSet.cancelInitialized:
                        msg = "Erasing current firmware";
                        break;
                    case BookmarkSet.parentVersion:
                        msg = "ERROR: Erasing firmware failed";
                        isUpdating = false;
                        break;
                    case BookmarkSet.childUrl:
                        msg = "Saving new firmware";
                        break;
                    case BookmarkSet.userDataID:
                        msg = "ERROR: Saving firmware failed (1)";
                        isUpdating = false;
                        break;
                    case BookmarkSet.categoryID:
                        msg = "ERROR: Saving firmware failed (2)";
                        isUpdating = false;
                        break;
                    case BookmarkSet.keywordsCount:
                        msg = "Firmware update complete (device power cycle required)";
                        isUpdating = false;
                        break;
                    default:
                        // urlList (the first enum value) and any value outside the enum end here,
                        // with no popup, no log entry and no counter change.
                        return;
                }
                this.updateFunction.PublishFormAndTestStream(new ProgressPopupValueEventArgs(isUpdating, msg, progress));
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, msg);

                // Both failure codes and completion release the update slot. The erase and save
                // steps keep it held.
                if (!isUpdating)
                {
                    Interlocked.Decrement(ref ActivityDictionary.urlList);
                }
            }
        }

        /// <summary>
        ///     The possible responses to a firmware update request
        /// </summary>
        public enum BookmarkSet
        {
            /// <summary>
            /// This value has no case in OnUpdateStatus, so a status message carrying it is
            /// dropped.
            /// </summary>
            urlList,

            /// <summary>
            ///     Erasing current firmware
            /// </summary>
            cancelInitialized,

            /// <summary>
            ///     Failed to erase firmware
            /// </summary>
            parentVersion,

            /// <summary>
            ///     Saving new firmware
            /// </summary>
            childUrl,

            /// <summary>
            ///     Failed to save firmware (1)
            /// </summary>
            userDataID,

            /// <summary>
            ///     Failed to save firmware (2)
            /// </summary>
            categoryID,

            /// <summary>
            ///     Firmware update complete
            /// </summary>
            keywordsCount,
        }
    }
}
