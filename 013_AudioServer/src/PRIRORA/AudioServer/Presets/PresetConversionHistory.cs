/*
 * Records which original preset file paths were converted to which target paths. The dictionary is
 * serialized under the data contract name "ConvertedFiles". AddMappingPair stores paths as given,
 * while AddRootlessMappingPair strips the drive or share root from both paths first. In either
 * case, adding a key again replaces its earlier target. ContainsMapping looks up a key exactly,
 * and ContainsMappingKey strips the root before looking up.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.TalbeVik;
using System.IO;
using PRIRORA.NetworkTypes;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.AudioServer.Presets
{
	[DataContract]
	internal class PresetConversionHistory
	{
		#region Constants
		public const int MajorVersion = 1;
		public const int MinorVersion = 1;
		#endregion // Constants

		#region Constructors
		internal PresetConversionHistory()
		{
			m_convertedFileMappings = new Dictionary<string, string>();
		}
		#endregion // Constructors

		#region Internal Methods
		internal void AddMappingPair(string originalRoute, string targetPath)
		{
			// DataContractSerializer does not run the constructor, so a deserialized instance can
			// hold a null dictionary here.
			if (m_convertedFileMappings == null)
			{
				m_convertedFileMappings = new Dictionary<string, string>
					{ { originalRoute, targetPath } };
			}
			else
			{
				// Removing before adding lets a repeated key overwrite its target instead of
				// making Add throw.
				if (m_convertedFileMappings.ContainsKey(originalRoute))
				{
					m_convertedFileMappings.Remove(originalRoute);
				}
				m_convertedFileMappings.Add(originalRoute, targetPath);
			}
		}

		internal void AddRootlessMappingPair(string originalPath, string targetPath)
		{
			// When the dictionary was null the first pair is stored rootless, like later
			// pairs.
			if (m_convertedFileMappings == null)
			{
				m_convertedFileMappings = new Dictionary<string, string>
					{ { RemovePathRoot(originalPath), RemovePathRoot(targetPath) } };
			}
			else
			{
				string rootlessOriginalPath = RemovePathRoot(originalPath);
				string rootlessTargetPath = RemovePathRoot(targetPath);
				if (m_convertedFileMappings.ContainsKey(rootlessOriginalPath))
				{
					m_convertedFileMappings.Remove(rootlessOriginalPath);
				}
				m_convertedFileMappings.Add(rootlessOriginalPath, rootlessTargetPath);
			}
		}
        internal bool ContainsMapping(string originalPath)
        {
            return m_convertedFileMappings.ContainsKey(originalPath);
        }

        internal bool ContainsMappingKey(string originalRoute)
        {
            string rootlessOriginalPath = RemovePathRoot(originalRoute);
            // A key whose rootless form is blank, such as a bare root like "C:\", is reported as
            // absent.
            if (!string.IsNullOrWhiteSpace(rootlessOriginalPath) &&
                ContainsMapping(rootlessOriginalPath))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// For example, "C:\Presets\a.xml" has the root "C:\" and becomes "Presets\a.xml". A
        /// relative path has an empty root and is returned unchanged.
        /// </summary>
        private static string RemovePathRoot(string originalRoute)
		{
			string originalRootPath = Path.GetPathRoot(originalRoute);
			if (!string.IsNullOrWhiteSpace(originalRootPath))
			{
				return originalRoute.Remove(0, originalRootPath.Length);
			}
			return originalRoute;
        }
        #endregion // Internal Methods

        #region Data Contract Properties
        [DataMember(Name = "ConvertedFiles")]
        private Dictionary<string, string> m_convertedFileMappings;
		#endregion // Data Contract Properties
	}
}
