/*
 * Maps licensable features to display descriptions and initial validity, and picks the features
 * that apply to the product family reported by Options. The live and broadcast lists both index
 * into the shared description and validity tables. Any feature in either list needs an entry in
 * both tables, or building the result throws KeyNotFoundException. V1 flag values are converted to
 * and from the numbered LicensedFeature values through a single equivalence table.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Options;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.NetworkTypes.LicenceManagerArgs
{
	/// <summary>
	/// A list of features that can be licensed for individual users.
	/// </summary>
	public static class LicenceFeatures
    {
		/// <summary>
		/// The live family is checked before broadcast, so the live list wins if both report true.
		/// If neither does, an empty dictionary is returned.
		/// </summary>
		public static IReadOnlyDictionary<LicensedFeature, string> GetProductFeatureList()
		{
			if (Options.Options.IsLiveFamily)
			{
				return GetLiveProductFeatureList();
			}

			if (Options.Options.IsBroadcastFamily)
			{
				return GetBroadcastProductFeatureList();
			}

			// What platform are we even on to get here?
			return new Dictionary<LicensedFeature, string>(0);
		}

		/// <summary>
		/// Builds a new dictionary from the broadcast list on each call. ToDictionary would throw
		/// on a duplicate entry in the list.
		/// </summary>
		public static IReadOnlyDictionary<LicensedFeature, string> GetBroadcastProductFeatureList()
		{
			return s_broadcastLicensedFeatures.ToDictionary(
				broadcastLicensedFeature => broadcastLicensedFeature,
				broadcastLicensedFeature => s_allLicensableFeaturesDescription[broadcastLicensedFeature]
			);
		}

		/// <summary>
		/// Builds a new dictionary from the live list on each call, using the same description
		/// lookup as the broadcast version.
		/// </summary>
		public static IReadOnlyDictionary<LicensedFeature, string> GetLiveProductFeatureList()
		{
			return s_liveLicensedFeatures.ToDictionary(
				liveLicensedFeature => liveLicensedFeature,
				liveLicensedFeature => s_allLicensableFeaturesDescription[liveLicensedFeature]
			);
		}

		/// <summary>
		/// Uses the same family choice as GetProductFeatureList, but the values come from the
		/// initial validity table. That table holds false for every feature, so each returned entry
		/// starts unlicensed.
		/// </summary>
		public static IReadOnlyDictionary<LicensedFeature, bool> GetLicensableFeatures()
		{
			if (Options.Options.IsLiveFamily)
			{
				return s_liveLicensedFeatures.ToDictionary(
					liveLicensedFeature => liveLicensedFeature,
					liveLicensedFeature => s_allLicensableFeaturesInitialValidity[liveLicensedFeature]
				);
			}

			if (Options.Options.IsBroadcastFamily)
			{
				return s_broadcastLicensedFeatures.ToDictionary(
					broadcastLicensedFeature => broadcastLicensedFeature,
					broadcastLicensedFeature => s_allLicensableFeaturesInitialValidity[broadcastLicensedFeature]
				);
			}

			// What platform are we even on to get here?
			return new Dictionary<LicensedFeature, bool>(0);
		}

		/// <summary>
		/// Throws KeyNotFoundException for None or for any value without a description entry.
		/// </summary>
		public static string GetFeatureDescription(LicensedFeature licensedFeature)
		{
			return s_allLicensableFeaturesDescription[licensedFeature];
		}

		/// <summary>
		/// Each named V1 bit maps to the LicensedFeature of the same name. An unnamed single bit
		/// such as 16 also yields None.
		/// </summary>
		public static LicensedFeature ConvertV1Feature(V1LicensedFeature v1Feature)
		{
			LicensedFeature licensedFeature;
			// Only single-bit V1 values and None are mapped. A combined flag value such as
			// DynamicAutomation | RenveliaStageboxControl (3) converts to None.
			return s_v1ToV2FeatureEquivalents.TryGetValue(v1Feature, out licensedFeature) ? licensedFeature : LicensedFeature.None;
		}

		public static V1LicensedFeature GetV1LicensedFeatureFromV2Feature(LicensedFeature v2Feature)
		{
			// When no entry has this value, DefaultIfEmpty yields a default pair whose key is
			// V1LicensedFeature.None. So a feature with no V1 equivalent, such as
			// L100PlusCapacity, returns None.
			return s_v1ToV2FeatureEquivalents.Where(v1ToV2FeatureEquivalent => v1ToV2FeatureEquivalent.Value == v2Feature).DefaultIfEmpty().Select(v1ToV2FeatureEquivalent => v1ToV2FeatureEquivalent.Key).FirstOrDefault();
		}

        #region Allowed Features

        /// <summary>
        /// None has no entry here, and every feature in either family list must have one.
        /// </summary>
        private static readonly IDictionary<LicensedFeature, string> s_allLicensableFeaturesDescription = new Dictionary<LicensedFeature, string>()
        {
            { LicensedFeature.DynamicAutomation, "Dynamic Automation" },
            { LicensedFeature.RenveliaStageboxControl, "Renvelia Stagebox Control" },
            { LicensedFeature.BackupModeCapable, "Backup Mode Capable" },
            { LicensedFeature.WindowsEmbeddedVersion10, "Embedded OS Licence" },
            { LicensedFeature.L100PlusCapacity, "L100 Plus" },
            { LicensedFeature.L200PlusCapacity, "L200 Plus" },
            { LicensedFeature.L350PlusCapacity, "L350 Plus" },
            { LicensedFeature.L350PlusECapacity, "L350 Plus E" },
            { LicensedFeature.L550PlusCapacity, "L550 Plus" },
            { LicensedFeature.BrineLinMP8RStageboxControl, "BrineLin Stagebox Control" },
            { LicensedFeature.TProcessingPack1, "Processing Pack 1 - 140" },
            { LicensedFeature.TProcessingPack2, "Processing Pack 2 - 256" },
            { LicensedFeature.TProcessingPack3, "Processing Pack 3 - 420" },
            { LicensedFeature.TProcessingPack4, "Processing Pack 4 - 600" },
            { LicensedFeature.TProcessingPack5, "Processing Pack 5 - 800" },
            { LicensedFeature.RenveliaWirelessControl, "Renvelia Wireless Control" },
            { LicensedFeature.PreviewModeCapable, "Preview Mode Capable" },
            { LicensedFeature.AllowedDevicesList, "Allowed Devices List" },
            { LicensedFeature.ZenbeniaA168DStageboxControl, "ZenbeNia A168D Stagebox Control" },
            { LicensedFeature.ConnectToDspFromTempestControlApp, "Tempest Control App Online Mode" },
            { LicensedFeature.DisplayFaderOn, "Display Fader On" }
        };

        /// <summary>
        /// Every feature starts false, and GetLicensableFeatures copies these values for the active
        /// family.
        /// </summary>
        private static readonly Dictionary<LicensedFeature, bool> s_allLicensableFeaturesInitialValidity = new Dictionary<LicensedFeature, bool>()
        {
            { LicensedFeature.DynamicAutomation, false },
            { LicensedFeature.RenveliaStageboxControl, false },
            { LicensedFeature.BackupModeCapable, false },
            { LicensedFeature.WindowsEmbeddedVersion10, false },
            { LicensedFeature.L100PlusCapacity, false },
            { LicensedFeature.L200PlusCapacity, false },
            { LicensedFeature.L350PlusCapacity, false },
            { LicensedFeature.L350PlusECapacity, false },
            { LicensedFeature.L550PlusCapacity, false },
            { LicensedFeature.BrineLinMP8RStageboxControl, false },
            { LicensedFeature.TProcessingPack1, false },
            { LicensedFeature.TProcessingPack2, false },
            { LicensedFeature.TProcessingPack3, false },
            { LicensedFeature.TProcessingPack4, false },
            { LicensedFeature.TProcessingPack5, false },
            { LicensedFeature.RenveliaWirelessControl, false },
            { LicensedFeature.PreviewModeCapable, false },
            { LicensedFeature.AllowedDevicesList, false },
            { LicensedFeature.ZenbeniaA168DStageboxControl, false },
            { LicensedFeature.ConnectToDspFromTempestControlApp, false },
            { LicensedFeature.DisplayFaderOn, false }
        };

        /// <summary>
        /// Features shared with the broadcast list, such as RenveliaStageboxControl, appear in the
        /// results of both families.
        /// </summary>
        private static readonly List<LicensedFeature> s_liveLicensedFeatures = new List<LicensedFeature>
        {
            LicensedFeature.RenveliaStageboxControl,
            LicensedFeature.L100PlusCapacity,
            LicensedFeature.L200PlusCapacity,
            LicensedFeature.L350PlusCapacity,
            LicensedFeature.L350PlusECapacity,
            LicensedFeature.L550PlusCapacity,
            LicensedFeature.RenveliaWirelessControl,
            LicensedFeature.PreviewModeCapable,
            LicensedFeature.AllowedDevicesList,
        };

        /// <summary>
        /// The L capacity features and AllowedDevicesList are absent here, so they appear only for
        /// the live family.
        /// </summary>
        private static readonly List<LicensedFeature> s_broadcastLicensedFeatures = new List<LicensedFeature>
        {
            LicensedFeature.DynamicAutomation,
            LicensedFeature.RenveliaStageboxControl,
            LicensedFeature.BackupModeCapable,
            LicensedFeature.WindowsEmbeddedVersion10,
            LicensedFeature.BrineLinMP8RStageboxControl,
            LicensedFeature.TProcessingPack1,
            LicensedFeature.TProcessingPack2,
            LicensedFeature.TProcessingPack3,
            LicensedFeature.TProcessingPack4,
            LicensedFeature.TProcessingPack5,
            LicensedFeature.RenveliaWirelessControl,
            LicensedFeature.PreviewModeCapable,
            LicensedFeature.ZenbeniaA168DStageboxControl,
            LicensedFeature.ConnectToDspFromTempestControlApp,
            LicensedFeature.DisplayFaderOn
        };

        /// <summary>
        /// The values are powers of two and can be combined. They match LicensedFeature numerically
        /// only for the first two: BackupModeCapable is 4 here but 3 there, so conversion goes
        /// through the table rather than a cast.
        /// </summary>
        [Flags]
        public enum V1LicensedFeature
        {
            None = 0,
            DynamicAutomation = 1 << 0,
            RenveliaStageboxControl = 1 << 1,
            BackupModeCapable = 1 << 2,
            WindowsEmbeddedVersion10 = 1 << 3,
        }

        /// <summary>
        /// Each value appears once, so the reverse search in GetV1LicensedFeatureFromV2Feature
        /// finds at most one match.
        /// </summary>
        private static readonly IDictionary<V1LicensedFeature, LicensedFeature> s_v1ToV2FeatureEquivalents = new Dictionary<V1LicensedFeature, LicensedFeature>
        {
            { V1LicensedFeature.None, LicensedFeature.None },
            { V1LicensedFeature.DynamicAutomation, LicensedFeature.DynamicAutomation },
            { V1LicensedFeature.RenveliaStageboxControl, LicensedFeature.RenveliaStageboxControl },
            { V1LicensedFeature.BackupModeCapable, LicensedFeature.BackupModeCapable },
            { V1LicensedFeature.WindowsEmbeddedVersion10, LicensedFeature.WindowsEmbeddedVersion10 }
        };

        /// <summary>
        /// New licensed features can be added at any time as long as it is documented in the product that can be licensed.
        /// But new licensed features must be added to the end of the list to keep backward compatibility.
        /// </summary>
        public enum LicensedFeature
        {
            /// <summary>
            /// None has no description or validity entry, so GetFeatureDescription throws for it.
            /// </summary>
            None = 0,
            DynamicAutomation = 1,
            RenveliaStageboxControl = 2,
            BackupModeCapable = 3,
            WindowsEmbeddedVersion10 = 4,
            L100PlusCapacity = 5,
            L200PlusCapacity = 6,
            L350PlusCapacity = 7,
            L550PlusCapacity = 8,
            BrineLinMP8RStageboxControl = 9,
            TProcessingPack1 = 10,
            TProcessingPack2 = 11,
            TProcessingPack3 = 12,
            TProcessingPack4 = 13,
            TProcessingPack5 = 14,
            RenveliaWirelessControl = 15,
            PreviewModeCapable = 16,
            AllowedDevicesList = 17,
            ZenbeniaA168DStageboxControl = 18,
            ConnectToDspFromTempestControlApp = 19,
            /// <summary>
            /// The explicit number identifies the feature, not its place in the tables, so this
            /// keeps 20 even though the lists place it after L350PlusCapacity.
            /// </summary>
            L350PlusECapacity = 20,
            DisplayFaderOn = 21
        }

		#endregion
	}

	public static class LicensedFeatureExtension
	{
		/// <summary>
		/// Only WindowsEmbeddedVersion10 counts as an operating system licence.
		/// </summary>
		public static bool IsOperatingSystemLicence(this LicenceFeatures.LicensedFeature feature)
		{
			return feature == LicenceFeatures.LicensedFeature.WindowsEmbeddedVersion10;
		}
	}
}
