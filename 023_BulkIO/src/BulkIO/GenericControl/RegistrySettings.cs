/*
 * Builds the function name for one setting from a port. The name is the port's prefix followed by
 * the setting name, with "Secondary" inserted between them for secondary ports.
 */
using System;
using MadiPortDriver = PRIRORA.BulkIO.MadiPortDriver;
using MainMadiPortDriver = PRIRORA.BulkIO.PrimaryMadiPortDriver;
using BackupMadiPortDriver = PRIRORA.BulkIO.SecondaryMadiPortDriver;

namespace BulkIO.GenericControl
{
    internal class RegistrySettings
    {
        private readonly string m_SettingName;

        public RegistrySettings(string settingName)
        {
            m_SettingName = settingName;
        }

        public string LoadPage(MadiPortDriver port)
        {
            string prefix = PRIRORA.BulkIO.GenericControl.Functions.RedundantDspCoreComponentExtensions.BuildFunctionNamePrefix(port);
            // Primary ports are checked first. For example, prefix "X" with
            // "PortRedundancyEnabledState" gives "XPortRedundancyEnabledState" for a primary port
            // and "XSecondaryPortRedundancyEnabledState" for a secondary one.
            if ((object) port is MainMadiPortDriver)
                return prefix + m_SettingName;
            if (port is BackupMadiPortDriver)
                return prefix + "Secondary" + m_SettingName;
            // Any port that is neither primary nor secondary throws NotSupportedException.
            throw new NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
        }
    }
}
