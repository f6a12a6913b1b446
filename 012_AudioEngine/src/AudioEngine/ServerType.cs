using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Abstracts;
using PRIRORA.BulkIO;
using PRIRORA.TalbeVik.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
	/// <summary>
	/// Owns the concentrator firmware-update pieces and shares one firmware file set between the
	/// version builder and the updater.
	/// </summary>
	public sealed class ServerType
	{
		private readonly StubSet progressPublisher;
		private readonly PathEventArgs firmwareUpdater;
		private readonly PaneInfo versionDataBuilder;

		public ServerType(XmlFileFactory core, DeploymentSettings settings)
		{
		    // One file set is shared, so version probing and the updater always see the same
		    // update files.
		    TemplateStream firmwareFiles = new TemplateStream();
		    versionDataBuilder = new PaneInfo(firmwareFiles);
		    this.firmwareUpdater = new PathEventArgs(core, firmwareFiles, settings);
		    this.progressPublisher = new StubSet(this.firmwareUpdater);

		    // Firmware update status messages arrive on channel 75; each is decoded by
		    // HandleFirmwareUpdateStatus.
		    core.ClearPlugin(75, new XmlFileFactory.SymbolQueue(HandleFirmwareUpdateStatus));
		}

		internal PathEventArgs PublishClient
		{
			get
			{
				return this.firmwareUpdater;
			}
		}

		/// <summary>
		/// Returns a firmware version data builder for device hardware version probing.
		/// </summary>
		/// <remarks>
		/// For 041 <see cref="IBuildsFirmwareVersionData.Get041VersionData"/>
		/// For 023 <see cref="IBuildsFirmwareVersionData.Get023VersionData"/>
		/// </remarks>
		public IBuildsFirmwareVersionData BatchBuildTemplate
		{
			get
			{
				return this.versionDataBuilder;
			}
		}

        // MADI Concentrator Firmware Update

        /// <summary>
        /// Firmware update status codes reported by the device.
        /// </summary>
        public enum NodeList
        {
            /// <summary>
            /// No status to report.
            /// </summary>
            queryID,

            /// <summary>
            /// Current firmware is being erased.
            /// </summary>
            activeFont,

            /// <summary>
            /// Erasing the current firmware failed.
            /// </summary>
            sessionCache,

            /// <summary>
            /// New firmware is being saved.
            /// </summary>
            uriHandle,

            /// <summary>
            /// Saving the new firmware failed (1).
            /// </summary>
            pathCache,

            /// <summary>
            /// Saving the new firmware failed (2).
            /// </summary>
            uriCache,

            /// <summary>
            /// Update has completed so ready for device power cycle.
            /// </summary>
            previousHandler,
        }

        /// <summary>
        /// Used to decode firmware update status info.
        /// </summary>
        private void HandleFirmwareUpdateStatus(IconFactory stream)
        {
            // The status must be read before the progress value, because that is the order they
            // sit in the message.
            int status = stream.DeployIcon();
            int progress = stream.DeployIcon();

            string message;
            bool isError = false;
            bool isRunning = true;

            // A status that matches no case, including queryID, returns before anything is
            // published or traced.
            switch ((NodeList)status)
            {
                case NodeList.activeFont:
                    message = "Erasing current firmware";
                    break;

                case NodeList.sessionCache:
                    message = "ERROR: Erasing firmware failed";
                    isError = true;
                    break;

                case NodeList.uriHandle:
                    message = "Saving new firmware";
                    break;

                case NodeList.pathCache:
                    message = "ERROR: Saving firmware failed (1)";
                    isError = true;
                    break;

                case NodeList.uriCache:
                    message = "ERROR: Saving firmware failed (2)";
                    isError = true;
                    break;

                // Completion is published with isError set and isRunning cleared, so the popup
                // stops running and still calls for a power cycle.
                case NodeList.previousHandler:
                    message = "Firmware update complete (device power cycle required)";
                    isError = true;
                    isRunning = false;
                    break;

                default:
                    return;
            }


            // Progress is passed on unchanged from the device message; this method never scales or
            // clamps it.
            this.progressPublisher.BatchBuildAssembly(new ProgressPopupValueEventArgs(isRunning, message, progress, isError));
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
		}
	}
}
