using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;


namespace AudioServer
{
    class ConditionQueue
    {
        private readonly VideoFormat[] selectedFormats;
        private const SyncSource DefaultSource = SyncSource.Internal;
        /// <summary>
        /// Second choice of source, used when both settings name the same one.
        /// </summary>
        private const SyncSource RedundantSource = (SyncSource)1;

        private static readonly List<SyncSource> sourceList;
        private static readonly SyncSource[] sources = new[] { DefaultSource, RedundantSource };

        private readonly XmlFileSerializer primarySetting;
        private readonly XmlFileSerializer secondarySetting;

        public static readonly SeverityTraceSource previousOutput = new SeverityTraceSource("ExternalSyncRedundancySettings");

        /// <summary>
        /// Keeps the two selections distinct: on a clash the secondary moves to RedundantSource, or
        /// to DefaultSource when that is the clashing value. The primary is never changed.
        /// </summary>
        private void OnSettingChanged(object sender, EventArgs e)
        {
            SyncSource likelyOtherRedundancy = primarySetting.CurrentEnumValue.EnumValue;
            SyncSource currentValue = secondarySetting.CurrentEnumValue.EnumValue;

            if(likelyOtherRedundancy == currentValue)
            {
                if(likelyOtherRedundancy == RedundantSource)
                {
                    // Both settings select the same source, so move the second one to the default source
                    secondarySetting.SetValue(new EnumValueEventArgs<SyncSource>(DefaultSource));
                }
                else
                {
                    // Both settings select the same source, so move the second one to the redundant source
                    secondarySetting.SetValue(new EnumValueEventArgs<SyncSource>(RedundantSource));
                }
            }
        }

        /// <summary>
        /// Returns true iff the given video format is not already among the selections
        /// </summary>
        private Boolean IsUnique(VideoFormat format)
        {
            // Uses LINQ Contains, so selectedFormats must not be null.
            return !this.selectedFormats.Contains(format);
        }
    }
}
