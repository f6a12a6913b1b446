/*
 * Describes a saved project through auto-properties: the path on disk, model and sample rate with
 * their display strings, version numbers, software version strings, a template flag, saved clients
 * and the last save time. The model and sample-rate constructor derives the two display strings
 * and the combined SystemInfoStr from the enum values. The parameterless constructor creates only
 * the client list. Three formatters render the values for display, logging and diagnostics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// ProjectData is the new central project class that replaces V1's ProjectInfo.
    /// It contains the metadata for the saved project, including Guid to find all the files 
    /// that are part of this project.
    /// </summary>
    public class ProjectMetadata : FileSerializableObject<ProjectMetadata>
    {
        /// <summary>
        /// No constructor here applies these constants, so MajorVersion and MinorVersion stay 0
        /// unless the caller sets them.
        /// </summary>
        public const int CurrentProjMajorVersion = 5;
        public const int CurrentProjMinorVersion = 0;
        
        public ProjectMetadata()
        {
            SavedClients = new List<ProxyClientDetails>();
        }

        /// <summary>
        /// SystemInfoStr is built from the two display strings. A model description "X" and a rate
        /// name "Y" give "Model: X    Sample rate: Y".
        /// </summary>
        public ProjectMetadata(Model model, SampleRate sRate)
        {
            SavedClients = new List<ProxyClientDetails>();
            SystemModel = model;
            SystemSampleRate = sRate;
            SystemModelStr = model.ToDescription();
            SystemSampleRateStr = SampleRateDisplayNames.ToDisplayName(sRate);
            SystemInfoStr = MakeSystemInfoStr(SystemModelStr, SystemSampleRateStr);
        }

        /// <summary>
        /// SavedClients is copied by reference, so the copy and the source share one client list.
        /// </summary>
        public ProjectMetadata(ProjectMetadata other)
        {
            FullPathOnDisk = other.FullPathOnDisk;
            SystemModel = other.SystemModel;
            SystemSampleRate = other.SystemSampleRate;
            MajorVersion = other.MajorVersion;
            MinorVersion = other.MinorVersion;
            SystemSoftwareVersionsStr = other.SystemSoftwareVersionsStr;
            DspSoftwareVersionStr = other.DspSoftwareVersionStr;
            FirmwareVersionStr = other.FirmwareVersionStr;
            IsTemplateFile = other.IsTemplateFile;
            SavedClients = other.SavedClients;
            LastSavedTime = other.LastSavedTime;
            SystemInfoStr = other.SystemInfoStr;
        }
        
        public string FullPathOnDisk { get; set; }

        /// <summary>
        /// "Not Set" appears only when the path is null. For example, "C:\p\demo.proj" gives
        /// "demo", and an empty path gives "".
        /// </summary>
        public string Name
        {
            get { return FullPathOnDisk == null ? "Not Set" : Path.GetFileNameWithoutExtension(FullPathOnDisk); }
        }

        public Model SystemModel { get; set; }

        public string SystemModelStr { get; set; }

        public SampleRate SystemSampleRate { get; set; }

        public string SystemSampleRateStr { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public string SystemSoftwareVersionsStr { get; set; }

        public string DspSoftwareVersionStr { get; set; }

        public string FirmwareVersionStr { get; set; }

        public string SystemInfoStr { get; set; }

        public bool IsTemplateFile { get; set; }

        public List<ProxyClientDetails> SavedClients { get; set; }

        public DateTime LastSavedTime { get; set; }

        /// <summary>
        /// The four spaces between the two parts are kept as written in every SystemInfoStr.
        /// </summary>
        public static string MakeSystemInfoStr(string modelStr, string sRateStr)
        {
            return string.Format("Model: {0}    Sample rate: {1}", modelStr, sRateStr);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Path=" + FullPathOnDisk);
            sb.AppendFormat("Version={0}.{1}\n", MajorVersion, MinorVersion);

            return sb.ToString();
        }

        public string ToLogString()
        {
            var sb = new StringBuilder();

            // LastSavedTime is formatted with DateTime's default string form. The software info is
            // appended only when it is not null or whitespace.
            sb.AppendFormat("Data=V{0}.{1} {2}, Saved on {3} ", MajorVersion, MinorVersion, SystemInfoStr, LastSavedTime);
            if (!string.IsNullOrWhiteSpace(SystemSoftwareVersionsStr))
                sb.AppendFormat("SW info={0}", SystemSoftwareVersionsStr);

            return sb.ToString();
        }

        public string ToDiagString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Saved Path=" + FullPathOnDisk);
            sb.AppendFormat("Version={0}.{1} Template={2}\n", MajorVersion, MinorVersion, IsTemplateFile);
            sb.AppendLine("Saving system's software version strings:");
            sb.AppendFormat("{0}", SystemSoftwareVersionsStr);
            sb.AppendLine();

            sb.AppendLine("Saving system's hardware details:");
            sb.AppendFormat("{0}", SystemModel);
            sb.AppendLine();
            
            sb.AppendLine("Clients:");
            // Each client is written on its own line using that client's ToString.
            foreach (var c in SavedClients)
            {
                sb.AppendLine("CLIENT: " + c);
            }

            return sb.ToString();
        }
    } // ProjectMetadata
} // namespace PRIRORA.ProjectLib
