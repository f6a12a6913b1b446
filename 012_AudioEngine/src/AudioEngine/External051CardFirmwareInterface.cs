/*
 * Tracks the firmware state of external 051 cards per blacklight port and offers a button that
 * starts an update. MethodDictionary reads the required versions for the 051 and 051Twin files,
 * creates one DialogSettings per External051 regular and subscribes to the status source. Each
 * BlacklightDeviceStatusChanged event is routed by port index to that port's DialogSettings, which
 * passes the status on to its current and required SolutionList entries. When pressed,
 * TextFileFactory hands its SolutionList's card index, file path and versions to
 * External051CardFirmwareUpdater.DoUpdate.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Holds the two SolutionList entries for one port, current first and required second, and
    /// UpdateStatus and Reset reach both in that order.
    /// </summary>
    internal class DialogSettings
    {
        public DialogSettings(int blacklightPortIndex)
        {
            BlacklightPortIndex = blacklightPortIndex;
            lines =
                new[]
                {
                    new SolutionList(BlacklightPortIndex, LineType.Current),
                    new SolutionList(BlacklightPortIndex, LineType.Required)
                };
        }

        public int BlacklightPortIndex
        {
            get { return blacklightPortIndex; }
            private set { blacklightPortIndex = value; }
        }

        public void UpdateStatus(PRIRORA.Blacklight.BlacklightDeviceStatus status)
        {
            foreach (SolutionList externalInstaller in lines)
            {
                externalInstaller.JoinView(status);
            }
        }

		/// <summary>
		/// MethodDictionary.DisableDirectory calls this for every port.
		/// </summary>
		internal void Reset()
        {
            foreach (SolutionList externalInstaller in lines)
            {
                externalInstaller.CopyConnection();
            }
        }

		internal enum LineType
        {
            Current = 1,
            Required = 2
        }

        private int blacklightPortIndex;
        internal SolutionList[] lines;
    }

    internal sealed class TextFileFactory : AssignerFunction
    {
        /// <summary>
        /// Maps the line's blacklight port to a regular through ToRegular and uses the line's card
        /// index as the function index.
        /// </summary>
        public TextFileFactory(SolutionList line)
            : base("External051CardFirmwareUpdate", AssignerRegularity.External051, AssignerRegularityHelper.ToRegular(AssignerRegularity.External051, line.BlacklightPortIndex), (int) line.CardIndex, DisplayAs.Null, null, InputValidity.Button, OutputValidity.Valid, DisplayUnits.LocalisedText, LedColourType.None, true)
        {
            this.line = line;
        }

        protected override void Input(ValueEventArgs e)
        {
            trace.TraceEvent(
                TraceEventType.Information, 0, "User requested external 051 card firmware update.");

            // A false result from DoUpdate is only traced as a warning, and this method itself
            // sends no popup for it.
            if (
                !External051CardFirmwareUpdater.DoUpdate(
                    ShowProgress,
                    (int) line.CardIndex,
                    line.FullFilePath,
                    line.CurrentVersion,
                    line.RequiredVersion))
            {
                trace.TraceEvent(
                    TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        private void ShowProgress(bool inProgress, string message, int percent)
        {
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
        }

        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource(
                "External051CardUpdateFunction", SourceLevels.Information);

        private readonly SolutionList line;
    }

    internal class MethodDictionary
    {
        public const string Dir051Name             = "Firmware051";
        public const string Version051FileName     = "Firmware051_version.txt";
        public const string Dir051TwinName         = "Firmware051Twin";
        public const string Version051TwinFileName = "Firmware051Twin_version.txt";
        public const string File051Name            = "Firmware051.cdf";
        public const string File051TwinName        = "Firmware051Twin.cdf";

        /// <summary>
        /// Both required versions are stored before the per-port objects exist, and the event
        /// handler is attached last, so no status is routed before currentLog is filled.
        /// </summary>
        public MethodDictionary(SelectionStream statusSource)
        {
            RequiredVersion051 =
                ReadRequiredVersion(
                    Path.Combine(
                        PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory,
                        Dir051Name,
                        Version051FileName));

            RequiredVersion051Twin =
                ReadRequiredVersion(
                    Path.Combine(
                        PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory,
                        Dir051TwinName,
                        Version051TwinFileName));

            // Each array position equals the blacklight port index that the status events carry.
            int count = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External051);
            currentLog = new DialogSettings[count];
            for (int i = 0; i < count; ++i)
            {
                currentLog[i] = new DialogSettings(i);
            }

			statusSource.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
        }

        private void OnBlacklightDeviceStatusChanged(object sender, PRIRORA.Blacklight.BlacklightDeviceStatusEventArgs e)
        {
			var index = e.BlacklightDeviceStatus.BlacklightPortIndex;
			// A port index at or beyond the number of regulars is traced as an error and the
			// status is dropped.
			if (index < currentLog.Length)
			{
				currentLog[index].UpdateStatus(e.BlacklightDeviceStatus);
			}
			else
            {
                trace.TraceEvent(TraceEventType.Error,
				    0,
				    "External051CardFirmwareController - blacklight port index {0} out of range",
				    index);
            }
        }

        /// <summary>
        /// Resets the SolutionList entries of every port, one port after another.
        /// </summary>
        internal void DisableDirectory()
        {
            foreach (DialogSettings firmwareControl in currentLog)
            {
                firmwareControl.Reset();
            }
        }

        /// <summary>
        /// Returns 0 when update-file access is off, when the second line is missing, or when
        /// reading or parsing fails. Only the second line of the file is parsed.
        /// </summary>
        private static uint ReadRequiredVersion(string path)
        {
            uint requiredVersion = 0;
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (var sr = new StreamReader(path))
                    {
                        sr.ReadLine();
                        string regularVersions = sr.ReadLine();
                        if (regularVersions != null)
                        {
                            requiredVersion = uint.Parse(regularVersions);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error,
				        0,
					    "ReadRequiredVersion: file '{0}' failed with '{1}'",
                        path,
					    ex.Message);
                    requiredVersion = 0;
                }
            }

            return requiredVersion;
        }

        /// <summary>
        /// Static, yet assigned in the instance constructor, so each new MethodDictionary rereads
        /// the files and replaces the values every caller sees.
        /// </summary>
        public static uint RequiredVersion051 { get; private set; }
        public static uint RequiredVersion051Twin { get; private set; }

        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("External051CardFirmwareController");

        private readonly DialogSettings[] currentLog;
    }
}
