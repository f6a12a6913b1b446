using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PatchRouting
{
	/// <summary>
	/// Methods to process patch header information.
	/// </summary>
	internal static class ToolboxQueueMethodTree
	{
		/// <summary>
		/// One word character, digits, one non-word character, digits: "V1.0" gives major 1, minor
		/// 0.
		/// </summary>
		private const string VersionPattern = "^\\w(\\d+)\\W(\\d+)$";

		/// <summary>
		/// One non-word character each side of a word run, as in "[PatchData]"; names with spaces
		/// or punctuation do not match.
		/// </summary>
		private const string SectionPattern = "^\\W(\\w+)\\W$";

		public const string DataVersionKey = "DataVersion";

		public const string SystemNameKey = "SystemName";

		public const string SystemModelKey = "SystemModel";

		public const string SystemVersionKey = "SystemVersion";

		public const string SystemDateTimeKey = "SystemDateTime";

		/// <summary>
		/// Keys match the public key constants; each value is computed when the settings are
		/// formatted, so the date and time are taken at save time.
		/// </summary>
		private static readonly Dictionary<string, Func<string>> SettingProviders = new Dictionary<string, Func<string>>
		{
			{
				"DataVersion",
				GetDataVersion
			},
			{
				"SystemName",
				GetMachineName
			},
			{
				"SystemDateTime",
				GetDateTime
			},
			{
				"SystemModel",
				GetSystemModel
			},
			{
				"SystemVersion",
				GetFileVersion
			}
		};

		/// <summary>
		/// Get formatted patch settings so we can save them to the CSV patch file
		/// </summary>
		/// <returns>The formatted settings to save</returns>
		internal static IEnumerable<string[]> GetFormattedSettings()
		{
			// Each setting becomes a single-cell row "Key=Value", the form ExtractSettings splits
			// back.
			return SettingProviders.Select(setting => new string[] { setting.Key + "=" + setting.Value() }).ToList();
		}

		/// <summary>
		/// Check that a version number is valid.
		/// </summary>
		/// <param name="headerLine">Version number to be validated.</param>
		/// <param name="version">Version number, if valid.</param>
		/// <returns>True, if version is valid.</returns>
		internal static bool TryParseVersion(string headerLine, out Version version)
		{
			version = null;
			if (headerLine == null)
			{
				return false;
			}
			Match match = Regex.Match(headerLine, VersionPattern);
			// Build and revision are always zero, so the parsed version only equals one with zeros
			// there.
			if (!match.Success || match.Groups.Count != 3)
			{
				return false;
			}
			if (!int.TryParse(match.Groups[1].Value, out var major))
			{
				return false;
			}
			if (!int.TryParse(match.Groups[2].Value, out var minor))
			{
				return false;
			}
			version = new Version(major, minor, 0, 0);
			return true;
		}

		/// <summary>
		/// Make a section heading.
		/// </summary>
		/// <param name="headerLine">Header to display in [].</param>
		/// <returns>The section heading.</returns>
		internal static string MakeSectionHeading(string headerLine)
		{
			return "[" + headerLine + "]";
		}

		/// <summary>
		/// Check that a string is a valid patch header.
		/// </summary>
		/// <param name="headerLine">String to validate.</param>
		/// <param name="sectionName">Section to which string is bound.</param>
		/// <returns>True, if the string is a valid patch header.</returns>
		internal static bool IsSectionHeader(string headerLine, string sectionName = null)
		{
			// Throws on a null headerLine, since Regex.Match rejects null input.
			Match match = Regex.Match(headerLine, SectionPattern);
			if (!match.Success || match.Groups.Count != 2)
			{
				return false;
			}
			// With no section name any header matches; otherwise the comparison is exact and
			// case-sensitive.
			if (!string.IsNullOrEmpty(sectionName) && !sectionName.Equals(match.Groups[1].Value))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Return the application version string.
		/// </summary>
		/// <returns>E.g. "V3.0"</returns>
		private static string GetDataVersion()
		{
			Version currentVersion = BitmapTypeMethodTree.CurrentVersion;
			// Only major and minor are written, so TryParseVersion can read this back.
			return $"V{currentVersion.Major}.{currentVersion.Minor}";
		}

		/// <summary>
		/// Return the machine name.
		/// </summary>
		/// <returns>E.g. "D6000WB"</returns>
		private static string GetMachineName()
		{
			return ProcessUtil.MachineName;
		}

		/// <summary>
		/// Return the machine model name.
		/// </summary>
		/// <returns>E.g. "D64 m"</returns>
		private static string GetSystemModel()
		{
			return SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToDescription();
		}

		/// <summary>
		/// Return the file version.
		/// </summary>
		/// <returns>E.g. "26.12.34.56"</returns>
		private static string GetFileVersion()
		{
			return ProcessUtil.ExecutableFileVersion;
		}

		/// <summary>
		/// Return the current date and time.
		/// </summary>
		/// <returns>E.g. "2012-05-14 15:00:00"</returns>
		private static string GetDateTime()
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
