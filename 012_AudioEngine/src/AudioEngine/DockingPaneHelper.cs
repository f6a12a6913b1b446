/*
 * Shows the installed firmware version of six D124 cards and offers one button that exports the
 * bundled firmware file to a removable drive. The constructor reads the required version once from
 * a version text file, builds one VersionFunction per card, creates the shared ExportFunction if
 * none exists yet, and hands OnVersionsReceived to the connection. Each time that callback runs it
 * takes one version number per card from the received data, compares it with the required version
 * and pushes a status row to that card's VersionFunction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class DockingPaneHelper
    {
        private const string DirName         = @"Firmware124";
        private const string VersionFileName = @"Firmware124_version.txt";
        private const string FileName        = @"Firmware124.pof";
        /// <summary>
        /// Sizes versionFunctions and bounds both loops, so changing it also changes how many
        /// version values are taken from each received data set.
        /// </summary>
        private const int    CardCount       = 6;

        public DockingPaneHelper(Connection connection)
        {
            _requiredVersion = ReadRequiredVersion();
            _dspDisplayName  = connection.DisplayName;

            foreach (int index in Enumerable.Range(0, CardCount))
            {
                versionFunctions[index] = new VersionFunction(connection.DspRedundancyRank.ToString(), index, this);
            }

            // exportFunction is static, so only the first instance creates it and later instances
            // reuse that same button function.
            if (exportFunction == null)
            {
                exportFunction = new ExportFunction();
            }

            // Registered after the array is filled, so the callback finds every VersionFunction
            // already in place.
            connection.InsertToolbox(63, OnVersionsReceived);
        }

        /// <summary>
        /// Calls CleanDatabase once per card, in card order, taking each card's current version
        /// from data. The cases are tested in order, so a missing required version wins: with
        /// required 0, every card shows the missing-file error, even a card whose current value is
        /// 0.
        /// </summary>
        private void OnVersionsReceived(BookmarkSet data)
        {
            foreach (int pos in Enumerable.Range(0, CardCount))
            {
                uint currentVersion = data.CleanDatabase();
                if (_requiredVersion == 0)
                {
                    versionFunctions[pos].SetVersion(currentVersion.ToString(), "", "Error: Missing update file", false);
                }
                else if (currentVersion == 0)
                {
                    versionFunctions[pos].ClearVersion();
                }
                else
                {
                    // Example: current 118 and required 120 give "Update required" with the flag
                    // set, while equal values give "Up to date" with no flag.
                    bool updateRequired = !(currentVersion == _requiredVersion);
                    versionFunctions[pos].SetVersion(currentVersion.ToString(),
					    _requiredVersion.ToString(),
					    updateRequired ? "Update required (refer to install notes)" : "Up to date",
					    updateRequired);
                }
            }
        }

        /// <summary>
        /// Returns 0 when update-file access is off, when the file has fewer than two lines, or
        /// when opening or parsing fails. The first line is skipped and only the second is parsed
        /// as a uint, so text such as "12a" or a negative number ends in the catch.
        /// </summary>
        private static uint ReadRequiredVersion()
        {
            uint requiredVersion = 0;
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string path = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, DirName, VersionFileName);
                try
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
						reader.ReadLine();
						string regularVersions = reader.ReadLine();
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

        private readonly VersionFunction[] versionFunctions = new VersionFunction[CardCount];

        private class VersionFunction : AssignerFunction
        {
            public VersionFunction(string prefix, int index, DockingPaneHelper owner)
                : base(prefix + "DspD124CardVersionData",
					AssignerRegularity.Dsp,
					AssignerRegularityHelper.Min(AssignerRegularity.Dsp),
					index,
					DisplayAs.DfuList,
					null,
					InputValidity.Constrained,
					OutputValidity.Valid,
					DisplayUnits.LocalisedText,
					LedColourType.None, true)
            {
                this.owner = owner;
            }

            public void ClearVersion()
            {
				// An argument set with no rows, sent when the card reports version 0.
				SendToDisplays(new VersionListValueEventArgs());
			}

			/// <summary>
			/// Builds one row labelled with the DSP display name and a one-based card number, so
			/// index 2 gives "&lt;name&gt; D124 Card 3".
			/// </summary>
			public void SetVersion(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                VersionListValueEventArgs versionList = new VersionListValueEventArgs(
                    new[]
                    {
                        new VersionData(string.Format("{0} {1} {2}",
						    owner._dspDisplayName,
						    "D124 Card",
						    Index + 1),
                                        currentVersion,
                                        requiredVersion,
                                        status,
                                        updateRequired,
                                        0, 0, 0
                        )
                    }
                );

                SendToDisplays(versionList);
            }

            protected override void Input(ValueEventArgs e)
            {
            }

            private readonly DockingPaneHelper owner;
        }

        /// <summary>
        /// Button function that copies the bundled firmware file to the first removable drive. It
        /// reports through a progress popup that opens at 0% and closes at 100% on success, or at
        /// 0% on a missing drive or any failure.
        /// </summary>
        private class ExportFunction : AssignerFunction
        {
            private const string ExportDirName = @"Firmware\D124";

            public ExportFunction()
                : base("D124CardFirmwareUpdate",
				    AssignerRegularity.Dsp,
				    AssignerRegularityHelper.Min(AssignerRegularity.Dsp),
				    0,
				    DisplayAs.Null,
				    null,
				    InputValidity.Button,
				    OutputValidity.Valid,
				    DisplayUnits.LocalisedText,
				    LedColourType.None, true)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information,
				    0,
				    "User requested D124 card firmware export.");

                ShowProgress(true, @"Beginning D124 firmware export", 0);

                // Only the first removable drive in enumeration order is used. With none, the
                // popup closes at once and no file is touched.
                DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(x => x.DriveType == DriveType.Removable);
                if (drive == null)
                {
                    ShowProgress(false, @"Could not find a removable drive to export to", 0);
                    return;
                }

                // The try covers path building, folder creation, deletion and copying, so a
                // missing source file or an unwritable drive ends in the failure popup and an
                // error trace.
                try
                {
                    string targetDirectory = Path.Combine(drive.Name, PRIRORA.TalbeVik.SystemFilePaths.ProductExportRootDirName, ExportDirName);
                    if (!Directory.Exists(targetDirectory))
                    {
                        Directory.CreateDirectory(targetDirectory);
                    }

                    string sourceFile   = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, DirName, FileName);
                    string destFilename = Path.Combine(targetDirectory, FileName);
                    // File.Copy without overwrite throws if the destination exists, so an earlier
                    // export is deleted first.
                    if (File.Exists(destFilename))
                    {
						File.Delete(destFilename);
					}

                    File.Copy(sourceFile, destFilename);

                    ShowProgress(false, "Firmware export finished", 100);   
                }
                catch (Exception ex)
                {
                    ShowProgress(false, "Firmware export failed", 0);

                    trace.TraceEvent(TraceEventType.Error,
					    0,
					    @"Could not export firmware with {0}",
					    ex);
                }
            }

            private void ShowProgress(bool inProgress, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
            }
        }

        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);
        private static ExportFunction exportFunction;
        private readonly string        _dspDisplayName;
        private readonly uint          _requiredVersion;
    }
}
