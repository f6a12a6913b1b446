/*
 * Translates assigner functions into OSC device parameters, and parameters back into function
 * indexes, for several device types. A function is described by its device type, parameter type
 * and function index, plus an AssignerRegularity. ProcessDrive reduces the device type and
 * regularity to a FileStream group, and DisposeFunction uses that group to look up a static table
 * that yields the parameter id, legend and LED colour. Project devices skip the table: their id is
 * built directly, and their label and colour come from ActionHelper. ChangeCommand runs the table
 * backwards through functionIndexMap, the remaining helpers pick Lisa-specific ids per group or
 * apply an id through a configurer, and all shared state is static and read-only after type
 * initialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Stateless apart from the static lookup tables below, so its methods can be called in any
    /// order.
    /// </summary>
    internal static class StreamProvider
    {
        private const LedColourType defaultColour = LedColourType.Cyan;

        /// <summary>
        /// Used only to record a failed table lookup in DisposeFunction, at Information level.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("OscParameterIdHelper");

        /// <summary>
        /// Forward table from (device type, group, parameter type, function index) to parameter id,
        /// legend and colour. The parameter type is part of the key, so one index can be used twice
        /// in a group: Lisa optionsCache Real 5 is "Pan" while String 5 is "Label". Entries that
        /// pass no colour get ParameterInfo's default, LedColourType.Off, so "Label" and
        /// "Play/Pause" come back Off rather than Cyan. No entry uses FileStream.activeSession or
        /// nameCount, so groups ProcessDrive returns for those cases always miss here.
        /// </summary>
        private static readonly Dictionary<ParameterKey, ParameterInfo> parameterMap =
            new Dictionary<ParameterKey, ParameterInfo>
            {
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.valuesPosition,
                        ParameterType.Real, 0),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.MasterVolumeRealParameter,
                        "Master", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 0),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanPanReal,
                        "Pan", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 1),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanWidthReal,
                        "Width", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 2),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanDistanceReal,
                        "Distance", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 3),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanElevationReal,
                        "Elevation", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 4),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanAuxSendReal,
                        "Aux Send", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 5),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightPanReal,
                        "Pan", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 6),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightWidthReal,
                        "Width", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 7),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightDistanceReal,
                        "Distance", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 8),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightElevationReal,
                        "Elevation", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 9),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightAuxSendReal,
                        "Aux Send", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.Real, 10),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanPanSpreadReal,
                        "Pan Spread", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.optionsCache, ParameterType.String, 5),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetChanNameString,
                        "Label")
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 0),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixPanReal,
                        "Pan", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 1),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixWidthReal,
                        "Width", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 2),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixDistanceReal,
                        "Distance", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 3),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixElevationReal,
                        "Elevation", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 4),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixAuxSendReal,
                        "Aux Send", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 5),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightPanReal,
                        "Pan", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 6),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightWidthReal,
                        "Width", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 7),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightDistanceReal,
                        "Distance", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 8),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightElevationReal,
                        "Elevation", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 9),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightAuxSendReal,
                        "Aux Send", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.Real, 10),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixPanSpreadReal,
                        "Pan Spread", LedColourType.DarkViolet)
                },
                {
                    new ParameterKey(OscDeviceType.Lisa, FileStream.managerCollection, ParameterType.String, 5),
                    new ParameterInfo(OscDeviceType.Lisa, LisaOscProtocol.SetMixNameString,
                        "Label")
                },
                {
                    new ParameterKey(OscDeviceType.Sigma, FileStream.parentLock, ParameterType.Real, 0),
                    new ParameterInfo(OscDeviceType.Sigma, SigmaOscProtocol.FaderParameterId,
                        "Fader", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Sigma, FileStream.parentLock, ParameterType.Bitfield, 0),
                    new ParameterInfo(OscDeviceType.Sigma, SigmaOscProtocol.MuteParameterId,
                        "Mute", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Sigma, FileStream.parentLock, ParameterType.Bitfield, 1),
                    new ParameterInfo(OscDeviceType.Sigma, SigmaOscProtocol.SoloParameterId,
                        "Solo", LedColourType.Cyan)
                },
                {
                    new ParameterKey(OscDeviceType.Ds100, FileStream.rootCategory, ParameterType.Real, 0),
                    new ParameterInfo(OscDeviceType.Ds100, Ds100OscProtocol.XPosition,
                        "X Pos", LedColourType.Green)
                },
                {
                    new ParameterKey(OscDeviceType.Ds100, FileStream.rootCategory, ParameterType.Real, 1),
                    new ParameterInfo(OscDeviceType.Ds100, Ds100OscProtocol.YPosition,
                        "Y Pos", LedColourType.Green)
                },
                {
                    new ParameterKey(OscDeviceType.Ds100, FileStream.rootCategory, ParameterType.Real, 2),
                    new ParameterInfo(OscDeviceType.Ds100, Ds100OscProtocol.Spread,
                        "Spread", LedColourType.Green)
                },
                {
                    new ParameterKey(OscDeviceType.Ds100, FileStream.rootCategory, ParameterType.Int, 0),
                    new ParameterInfo(OscDeviceType.Ds100, Ds100OscProtocol.Delay,
                        "Delay", LedColourType.Green)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.timerDisposed, ParameterType.Real, 0),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.MixLevelParameterId,
                        "Mix", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.Real, 0),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.XPositionParameterId,
                        "X Pos", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.Real, 1),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.YPositionParameterId,
                        "Y Pos", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.Real, 2),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.CrossFadeParameterId,
                        "Crossfade", LedColourType.Azure)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.Real, 3),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.SpreadParameterId,
                        "Spread", LedColourType.Indigo)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.Real, 4),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.RateParameterId,
                        "Rate", LedColourType.Indigo)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.String, 0),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.SpacemapANameParameterId,
                        "Spacemap A", LedColourType.Indigo)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.String, 1),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.SpacemapBNameParameterId,
                        "Spacemap B", LedColourType.Azure)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.String, 2),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.TrajectoryNameParameterId,
                        "Trajectory", LedColourType.Orange)
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.String, 3),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.ChannelNameParameterId,
                        "Label")
                },
                {
                    new ParameterKey(OscDeviceType.SpaceMap, FileStream.firstPath, ParameterType.String, 4),
                    new ParameterInfo(OscDeviceType.SpaceMap, SpacemapOscProtocol.TrajectoryStatusParameterId,
                        "Play/Pause")
                }
            };

        /// <summary>
        /// Reverse table built from parameterMap's values. ParameterInfo equality ignores legend
        /// and colour, so two entries with the same device type and parameter id would collide, and
        /// ToDictionary would throw on the duplicate key when the class is first used. Each id in
        /// the table is therefore listed once per device type.
        /// </summary>
        private static readonly Dictionary<ParameterInfo, int> functionIndexMap = parameterMap
            .ToDictionary(pair => pair.Value, pair => pair.Key.FunctionIndex);

        /// <summary>
        /// The four Lisa pan ids, channel and mix, left and right, that UnregisterXmlFile reports
        /// as high resolution.
        /// </summary>
        private static readonly HashSet<DeviceParameterId> lisaHighResolutionRealIds = new HashSet<DeviceParameterId>
        {
            LisaOscProtocol.SetChanPanReal,
            LisaOscProtocol.SetChanRightPanReal,
            LisaOscProtocol.SetMixPanReal,
            LisaOscProtocol.SetMixRightPanReal
        };

        private static HashSet<DeviceParameterId> LisaHighResolutionRealIds
        {
            get { return lisaHighResolutionRealIds; }
        }

        /// <summary>
        /// Resolves one assigner function to a parameter id and fills legend and colour for its
        /// display. Project devices use only channelIndex and never read regularity. Every other
        /// device uses regularity and never reads channelIndex. Returns null when the table has no
        /// entry, leaving legend empty and colour Cyan.
        /// </summary>
        internal static DeviceParameterId DisposeFunction(OscDeviceType deviceType, ParameterType parameterType,
            int functionIndex, int channelIndex, AssignerRegularity regularity, out string legend, out LedColourType colour)
        {
            // Out parameters must be assigned on every path; these values are what a caller sees
            // after a failed lookup.
            legend = string.Empty;
            colour = LedColourType.Cyan;

            // Project ids are not in parameterMap and are built from the raw type and index, so
            // this branch returns before ProcessDrive is reached.
            if (deviceType == OscDeviceType.Project)
            {
                return GetProjectParameterId(parameterType, functionIndex, channelIndex, out legend, out colour);
            }

            // Example: Lisa with a regularity that resolves to LisaChannel gives
            // FileStream.optionsCache. With ParameterType.Real and functionIndex 2 the key below
            // finds SetChanDistanceReal, legend "Distance", colour DarkViolet.
            var drySlotIndex = ProcessDrive(deviceType, regularity);

            var key = new ParameterKey(deviceType, drySlotIndex, parameterType, functionIndex);
            ParameterInfo parameterInfo;
            // Matches by value through ParameterKey.Equals and GetHashCode, so a freshly built key
            // finds the table entry.
            if (parameterMap.TryGetValue(key, out parameterInfo))
            {
                legend = parameterInfo.Legend;
                colour = parameterInfo.Colour;
                return parameterInfo.ParameterId;
            }
            // A miss is logged rather than thrown. For example, a SpaceMap regularity that is
            // neither master, channel nor trajectory maps to activeSession, which has no entries.
            trace.TraceEvent(TraceEventType.Information, 0, "Could not find a DeviceParameterId for " +
                                                            deviceType + " " + parameterType + " " +
                                                            functionIndex);
            return null;
        }

        /// <summary>
        /// Every parameter type and index pair is accepted for Project devices. Only the label and
        /// colour depend on ActionHelper.DisconnectBitmap returning settings for this channel.
        /// </summary>
        private static DeviceParameterId GetProjectParameterId(ParameterType parameterType, int functionIndex,
            int channelIndex, out string legend,
            out LedColourType colour)
        {
            // The returned id is this newly built object on both paths below, whether or not
            // settings were found.
            var deviceParameterId = new DeviceParameterId(parameterType, functionIndex);

            var settings = ActionHelper.DisconnectBitmap(channelIndex, deviceParameterId);
            // No settings for this channel and id: fall back to a Cyan LED and an empty legend,
            // the same defaults DisposeFunction uses.
            if (settings == null)
            {
                colour = LedColourType.Cyan;
                legend = string.Empty;
                return deviceParameterId;
            }

            colour = settings.Colour;
            legend = settings.Label;
            return deviceParameterId;
        }

        /// <summary>
        /// Inverse of the table lookup in DisposeFunction: given a device type and an id from
        /// parameterMap, returns the functionIndex stored in that entry's key. Project ids are
        /// never in the table, so they always take the failure path.
        /// </summary>
        public static int ChangeCommand(OscDeviceType deviceType, DeviceParameterId parameterId)
        {
            int function;

            // The probe ParameterInfo carries default legend and colour; this still matches the
            // stored entry because equality compares only device type and parameter id.
            if (functionIndexMap.TryGetValue(
                new ParameterInfo(deviceType, parameterId), out function))
            {
                return function;
            }

            // The failure is reported through PriroraAssert.Fail. If execution continues, -1 is
            // returned, which is never a valid function index in the table, where all indexes are
            // 0 or above.
            PriroraAssert.Fail(string.Format("Couldn't find function index for {0} {1}", deviceType, parameterId));
            return -1;
        }

        /// <summary>
        /// Picks the Lisa mode id for a group. The master group valuesPosition has none and gets
        /// null. optionsCache gets the channel id, and any other group, managerCollection or not,
        /// falls through to the mix id.
        /// </summary>
        internal static DeviceParameterId UncheckAssembly(FileStream parameterGroup)
        {
            if (parameterGroup.Equals(FileStream.valuesPosition))
            {
                return null;
            }

            if (parameterGroup.Equals(FileStream.optionsCache))
            {
                return LisaOscProtocol.SetChanLisaModeInt;
            }

            // Reached for managerCollection but also for every non-Lisa group, so callers are
            // expected to pass only Lisa groups.
            return LisaOscProtocol.SetMixLisaModeInt;
        }

        /// <summary>
        /// Same three-way choice as UncheckAssembly, but for the stereo bitfield: null for
        /// valuesPosition, channel for optionsCache, mix for everything else.
        /// </summary>
        internal static DeviceParameterId IncreaseSolution(FileStream parameterGroup)
        {
            if (parameterGroup.Equals(FileStream.valuesPosition))
            {
                return null;
            }

            if (parameterGroup.Equals(FileStream.optionsCache))
            {
                return LisaOscProtocol.IsChanStereoBitfield;
            }

            return LisaOscProtocol.IsMixStereoBitfield;
        }

        /// <summary>
        /// Unlike the two helpers above, both Lisa groups are checked explicitly here. Any other
        /// group, valuesPosition included, yields null.
        /// </summary>
        internal static DeviceParameterId ConnectPane(FileStream parameterGroup)
        {
            if (parameterGroup.Equals(FileStream.optionsCache))
            {
                return LisaOscProtocol.SetSelectionToChanNoArgument;
            }

            if (parameterGroup.Equals(FileStream.managerCollection))
            {
                return LisaOscProtocol.SetSelectionToMixNoArgument;
            }

            return null;
        }

        /// <summary>
        /// Maps a device type and regularity to the FileStream group used as part of the
        /// parameterMap key. Sigma, Ds100 and Project each have one fixed group and ignore
        /// regularity. Lisa and SpaceMap split into a master group, a channel-like group and a
        /// fallback group, and any device type not listed returns activeSession.
        /// </summary>
        internal static FileStream ProcessDrive(OscDeviceType deviceType, AssignerRegularity regularity)
        {
            // Starts as the caller's regularity and is only replaced in the Lisa and SpaceMap
            // branches.
            var effectiveRegularity = regularity;

            switch (deviceType)
            {
                case OscDeviceType.Sigma:
                    return FileStream.parentLock;
                case OscDeviceType.Ds100:
                    return FileStream.rootCategory;
                // DisposeFunction returns early for Project, so this case matters only to other
                // callers of this method.
                case OscDeviceType.Project:
                    return FileStream.nameCount;
                case OscDeviceType.Lisa:
                    // The Lisa master regularity is tested before any conversion, so it maps
                    // straight to valuesPosition.
                    if (effectiveRegularity.Equals(AssignerRegularity.LisaMaster))
                    {
                        return FileStream.valuesPosition;
                    }

                    // A non-master regularity is first converted with GetMasterRegularity. The
                    // test is made on the original argument, which at this point equals
                    // effectiveRegularity.
                    if (!AssignerRegularityHelper.IsMasterRegularity(regularity))
                    {
                        effectiveRegularity = AssignerRegularityHelper.GetMasterRegularity(regularity);
                    }

                    // FromDry is applied whether or not the conversion above ran. The LisaChannel
                    // comparison below sees its result, not the caller's value.
                    effectiveRegularity = AssignerRegularityHelper.FromDry(effectiveRegularity);

                    if (effectiveRegularity.Equals(AssignerRegularity.LisaChannel))
                    {
                        return FileStream.optionsCache;
                    }

                    // Every Lisa regularity that is neither LisaMaster nor resolves to LisaChannel
                    // lands in managerCollection.
                    return FileStream.managerCollection;
                case OscDeviceType.SpaceMap:
                    // SpaceMap follows the same pattern as Lisa. Its master-volume regularity maps
                    // to timerDisposed, the group of the single "Mix" entry.
                    if (effectiveRegularity.Equals(AssignerRegularity.SpacemapMasterVolumeAssigner))
                    {
                        return FileStream.timerDisposed;
                    }

                    if (!AssignerRegularityHelper.IsMasterRegularity(regularity))
                    {
                        effectiveRegularity = AssignerRegularityHelper.GetMasterRegularity(regularity);
                    }

                    effectiveRegularity = AssignerRegularityHelper.FromDry(effectiveRegularity);

                    // Both channel and trajectory regularities share firstPath, which holds the
                    // position, crossfade, spread, rate and name entries.
                    if (effectiveRegularity.Equals(AssignerRegularity.SpacemapChannel) ||
                        effectiveRegularity.Equals(AssignerRegularity.SpacemapTrajectory))
                    {
                        return FileStream.firstPath;
                    }

                    // SpaceMap regularities that resolve to neither channel nor trajectory get
                    // activeSession, which has no table entries, so DisposeFunction returns null
                    // for them.
                    return FileStream.activeSession;
            }

            return FileStream.activeSession;
        }

        /// <summary>
        /// Applies a resolved id to a function. A null id marks the function Invalid, a missing
        /// configurer marks it Error, and only when both are present is the work handed to
        /// configurer.CloseProject.
        /// </summary>
        internal static void ReduceAction(AssignerFunction function, DeviceParameterId parameterId,
            OscChannelConfigurer configurer)
        {
            // Checked first: when both the id and the configurer are null, the function is marked
            // Invalid rather than Error. A null here is what DisposeFunction returns on a table
            // miss.
            if (parameterId == null)
            {
                function.SetInputValidity(InputValidity.Invalid, true);
                function.SetOutputValidity(OutputValidity.Invalid, true);
                return;
            }

            // Input and output validity are both set, so the function shows the same state on each
            // side.
            if (configurer == null)
            {
                function.SetInputValidity(InputValidity.Error, true);
                function.SetOutputValidity(OutputValidity.Error, true);
                return;
            }

            configurer.CloseProject(function, parameterId);
        }

        /// <summary>
        /// Reports whether an id is one of the high-resolution Lisa pan parameters. resolution is
        /// set to 0.384 on every call, even when false is returned. Example: Lisa with
        /// SetMixWidthReal returns false, yet resolution still reads 0.384, and SpaceMap with any
        /// id returns false on the device check alone.
        /// </summary>
        internal static bool UnregisterXmlFile(OscDeviceType deviceType, DeviceParameterId parameterId, out double resolution)
        {
            resolution = 0.384;
            return deviceType == OscDeviceType.Lisa && LisaHighResolutionRealIds.Contains(parameterId);
        }

        /// <summary>
        /// Lookup key for parameterMap. All four fields take part in equality and hashing, so two
        /// keys built from the same values find the same entry.
        /// </summary>
        private class ParameterKey : IEquatable<ParameterKey>
        {
            private readonly OscDeviceType deviceType;
            private readonly FileStream parameterGroup;
            private readonly ParameterType parameterType;
            private readonly int functionIndex;

            public ParameterKey(OscDeviceType deviceType, FileStream parameterGroup, ParameterType parameterType,
                int functionIndex)
            {
                this.deviceType = deviceType;
                this.parameterGroup = parameterGroup;
                this.parameterType = parameterType;
                this.functionIndex = functionIndex;
            }

            /// <summary>
            /// Exposed so functionIndexMap can copy the index out of each key when building the
            /// reverse table.
            /// </summary>
            public int FunctionIndex
            {
                get { return functionIndex; }
            }


            /// <summary>
            /// ParameterKey does not overload ==, so the null test compares references and does not
            /// recurse into this method.
            /// </summary>
            public bool Equals(ParameterKey other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return deviceType == other.deviceType && parameterGroup == other.parameterGroup &&
                       parameterType == other.parameterType && FunctionIndex == other.FunctionIndex;
            }

            /// <summary>
            /// The exact type check means an instance of a derived class never equals a
            /// ParameterKey, even with identical fields.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((ParameterKey) obj);
            }

            /// <summary>
            /// Combines the fields with the multiply-by-397 and XOR pattern, in the same order as
            /// Equals compares them. Example: with the first three fields casting to 0 and
            /// FunctionIndex 3, the hash is ((0*397^0)*397^0)*397^3 = 3.
            /// </summary>
            public override int GetHashCode()
            {
                // Unchecked lets the multiplications wrap around on overflow instead of throwing
                // if the project compiles in a checked context.
                unchecked
                {
                    var hash = (int) deviceType;
                    hash = (hash*397) ^ (int) parameterGroup;
                    hash = (hash*397) ^ (int) parameterType;
                    hash = (hash*397) ^ FunctionIndex;
                    return hash;
                }
            }
        }

        /// <summary>
        /// Value stored in parameterMap and used as the key of functionIndexMap. Legend and colour
        /// are carried for display but take no part in equality or hashing.
        /// </summary>
        private class ParameterInfo : IEquatable<ParameterInfo>
        {
            private readonly OscDeviceType deviceType;
            private readonly DeviceParameterId parameterId;
            private readonly string legend;
            private readonly LedColourType colour;

            /// <summary>
            /// The defaults allow the probe in ChangeCommand and table entries without a label or
            /// colour. Such entries report LedColourType.Off.
            /// </summary>
            public ParameterInfo(OscDeviceType deviceType, DeviceParameterId parameterId,
                string legend = "", LedColourType colour = LedColourType.Off)
            {
                this.deviceType = deviceType;
                this.parameterId = parameterId;
                this.legend = legend;
                this.colour = colour;
            }

            private OscDeviceType DeviceType
            {
                get { return deviceType; }
            }

            public DeviceParameterId ParameterId
            {
                get { return parameterId; }
            }

            public string Legend
            {
                get { return legend; }
            }

            public LedColourType Colour
            {
                get { return colour; }
            }

            public bool Equals(ParameterInfo other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // The static object.Equals handles a null ParameterId on either side, treating two
                // nulls as equal.
                return DeviceType == other.DeviceType && Equals(ParameterId, other.ParameterId);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                // As in ParameterKey, a derived-class instance never compares equal.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((ParameterInfo) obj);
            }

            /// <summary>
            /// Hashes the same two fields Equals compares, using 0 for a null ParameterId, so equal
            /// instances always give equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    return ((int) DeviceType*397) ^ (ParameterId != null ? ParameterId.GetHashCode() : 0);
                }
            }
        }
    }
}
