/*
 * Keeps a fixed, two-way catalogue that links OSC end point keys to parameter descriptions for
 * four kinds of OSC device. Each device has its own table. A table maps an Outline key, built from
 * a device type, a BuilderLoader value, a ParameterType and an index, to a RegistryList that pairs
 * the same device type with a protocol parameter, a display label and an LED colour. The four
 * tables are merged once into a forward map, and a reverse map turns a description back into its
 * key's FunctionIndex. DeleteStub reads the forward map and ClosePartition reads the reverse one;
 * both are filled during static initialization and nothing here changes them later.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;

namespace AudioServer
{
    /// <summary>
    /// Static, so every caller shares the same tables. Any exception thrown while building them
    /// surfaces as a TypeInitializationException on first use of the class, and the class stays
    /// unusable for the rest of the process.
    /// </summary>
    internal static class ProjectType
    {
        private const LedColourType DefaultColour = LedColourType.GreenOrange;

        /// <summary>
        /// Lisa entries fall into three groups keyed by the BuilderLoader value: a single Real
        /// entry under nodeLength for the master volume, then two groups under firstUserData and
        /// timerMap with one shared layout. In each of those two groups, Real 0 to 4 hold the
        /// left-hand parameters, Real 5 to 9 their right-hand counterparts under the same labels,
        /// and Real 10 the pan spread, so a label such as Pan does not identify an entry alone.
        /// String 5 and Real 5 share value and index and differ only in ParameterType; the
        /// initializer's Add throws if Outline equality treats them as the same key.
        /// </summary>
        private static readonly Dictionary<Outline, RegistryList> lisaEndPoints = new Dictionary<Outline, RegistryList>
        {
            { new Outline(OscDeviceType.Lisa, BuilderLoader.nodeLength, ParameterType.Real, 0), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.MasterVolumeRealParameter, "Master", LedColourType.GreenOrange) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 0), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanPanReal, "Pan", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 1), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanWidthReal, "Width", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 2), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanDistanceReal, "Distance", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 3), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanElevationReal, "Elevation", LedColourType.GreenOrange) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 4), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanAuxSendReal, "Aux Send", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 5), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightPanReal, "Pan", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 6), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightWidthReal, "Width", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 7), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightDistanceReal, "Distance", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 8), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightElevationReal, "Elevation", LedColourType.GreenOrange) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 9), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanRightAuxSendReal, "Aux Send", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.Real, 10), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanPanSpreadReal, "Pan Spread", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.firstUserData, ParameterType.String, 5), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetChanNameString, "Label", LedColourType.Red) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 0), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixPanReal, "Pan", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 1), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixWidthReal, "Width", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 2), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixDistanceReal, "Distance", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 3), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixElevationReal, "Elevation", LedColourType.GreenOrange) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 4), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixAuxSendReal, "Aux Send", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 5), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightPanReal, "Pan", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa,BuilderLoader.timerMap, ParameterType.Real, 6), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightWidthReal, "Width", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 7), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightDistanceReal, "Distance", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 8), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightElevationReal, "Elevation", LedColourType.GreenOrange) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 9), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixRightAuxSendReal, "Aux Send", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.Real, 10), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixPanSpreadReal, "Pan Spread", LedColourType.BlueGreen) },
            { new Outline(OscDeviceType.Lisa, BuilderLoader.timerMap, ParameterType.String, 5), new RegistryList(OscDeviceType.Lisa, LisaOscProtocol.SetMixNameString, "Label", LedColourType.Red) }
        };

        /// <summary>
        /// Indexes restart for each ParameterType: the fader is Real 0, while mute and solo are
        /// Boolean 0 and 1. Real 0 and Boolean 0 therefore differ only in their parameter type. All
        /// three entries share currentKeywords and one colour.
        /// </summary>
        private static readonly Dictionary<Outline, RegistryList> sigmaEndPoints = new Dictionary<Outline, RegistryList>
        {
            { new Outline(OscDeviceType.SigmaVirtualConsole, BuilderLoader.currentKeywords, ParameterType.Real, 0), new RegistryList(OscDeviceType.SigmaVirtualConsole, SigmaOscProtocol.FaderParameterId, "Fader", LedColourType.GreenOrange) },
            { new Outline(OscDeviceType.SigmaVirtualConsole, BuilderLoader.currentKeywords, ParameterType.Boolean, 0), new RegistryList(OscDeviceType.SigmaVirtualConsole, SigmaOscProtocol.MuteParameterId, "Mute", LedColourType.GreenOrange) },
            { new Outline(OscDeviceType.SigmaVirtualConsole, BuilderLoader.currentKeywords, ParameterType.Boolean, 1), new RegistryList(OscDeviceType.SigmaVirtualConsole, SigmaOscProtocol.SoloParameterId, "Solo", LedColourType.GreenOrange) }
        };

        /// <summary>
        /// Every Soundscape entry sits under previousOutput and uses white. Real 0 to 7 alternate X
        /// and Y positions for four position sets, so an even index n is the X position of set
        /// n/2+1 and the next odd index is its Y position; for example, Real 6 gives 6/2+1 = 4,
        /// which is XPosition4. Real 8 and 9 hold spread and the En-Space send, and the delay is
        /// the only Integer entry, at index 0.
        /// </summary>
        private static readonly Dictionary<Outline, RegistryList> soundscapeEndPoints = new Dictionary<Outline, RegistryList>
        {
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 0), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.XPosition1, "X-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 1), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.YPosition1, "Y-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 2), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.XPosition2, "X-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 3), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.YPosition2, "Y-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 4), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.XPosition3, "X-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 5), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.YPosition3, "Y-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 6), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.XPosition4, "X-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 7), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.YPosition4, "Y-Position", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 8), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Spread, "Spread", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Real, 9), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.EnspaceSend, "En-Space Send", LedColourType.White) },
            { new Outline(OscDeviceType.DbSoundscape, BuilderLoader.previousOutput, ParameterType.Integer, 0), new RegistryList(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Delay, "Delay", LedColourType.White) }
        };

        /// <summary>
        /// Spacemap uses two BuilderLoader values. parentQuery carries only the Real mix level at
        /// index 0. nextReason carries Real 0 to 4 for the X and Y positions, crossfade, spread and
        /// rate, and String 0 to 4 for the two spacemap names, the trajectory, the label and the
        /// play/pause state. Play/pause is registered as a String parameter, so a lookup for it
        /// must use ParameterType.String.
        /// </summary>
        private static readonly Dictionary<Outline, RegistryList> spacemapEndPoints = new Dictionary<Outline, RegistryList>
        {
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.parentQuery, ParameterType.Real, 0), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.MixLevelParameterId, "Mix", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.Real, 0), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.XPositionParameterId, "X Pos", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.Real, 1), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.YPositionParameterId, "Y Pos", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.Real, 2), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.CrossFadeParameterId, "Crossfade", LedColourType.Orange) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.Real, 3), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.SpreadParameterId, "Spread", LedColourType.Yellow) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.Real, 4), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.RateParameterId, "Rate", LedColourType.Yellow) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.String, 0), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.SpacemapANameParameterId, "Spacemap A", LedColourType.Yellow) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.String, 1), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.SpacemapBNameParameterId, "Spacemap B", LedColourType.Orange) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.String, 2), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.TrajectoryNameParameterId, "Trajectory", LedColourType.Cyan) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.String, 3), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.ChannelNameParameterId, "Label", LedColourType.Red) },
            { new Outline(OscDeviceType.Ascentech, BuilderLoader.nextReason, ParameterType.String, 4), new RegistryList(OscDeviceType.Ascentech, SpacemapOscProtocol.TrajectoryStatusParameterId, "Play/Pause", LedColourType.Red) }
        };

        /// <summary>
        /// Merges the four tables into one forward map. Static initializers run in textual order,
        /// so this line must stay below all four tables; placed above them, it would read null
        /// fields and Concat would throw. ToDictionary throws ArgumentException on equal keys. Keys
        /// from different tables carry different device types, which keeps them apart only if
        /// Outline equality compares the device type.
        /// </summary>
        private static readonly Dictionary<Outline, RegistryList> allEndPoints = lisaEndPoints.Concat(sigmaEndPoints).Concat(soundscapeEndPoints).Concat(spacemapEndPoints).ToDictionary(entry => entry.Key, entry => entry.Value);
        /// <summary>
        /// Reverse map from description to the key's FunctionIndex; it must come after allEndPoints
        /// for the same ordering reason. Only FunctionIndex is kept, so the other parts of the key
        /// cannot be recovered from this map. Because descriptions are dictionary keys here, two
        /// RegistryList values that compare equal would make ToDictionary throw during type
        /// initialization. A separately built description matches an entry only if RegistryList
        /// equality compares its contents.
        /// </summary>
        private static readonly Dictionary<RegistryList, int> endPointIds = allEndPoints.ToDictionary(entry => entry.Value, entry => entry.Key.FunctionIndex);

        /// <summary>
        /// Returns the full end point description for the given ID
        /// </summary>
        /// <param name="id">End point id</param>
        /// <returns>End point description or null if none found</returns>
        public static RegistryList DeleteStub(Outline id)
        {
            // Forward lookup that returns null for a key with no entry. For example, a Sigma key
            // under currentKeywords with ParameterType.Boolean and index 1 yields the Solo
            // description, while index 2 yields null. An Outline built anew with the same four
            // values finds its entry only if Outline equality compares those values.
            if (allEndPoints.TryGetValue(id, out var description)) return description;
            return null;
        }

        /// <summary>
        /// Returns the ID for the given end point parameter description
        /// </summary>
        /// <param name="description">Parameter description</param>
        /// <param name="endPointId">ID of the parameter</param>
        /// <returns>True if the ID was found</returns>
        public static bool ClosePartition(RegistryList description, out int endPointId)
        {
            // On a miss, TryGetValue still writes endPointId and sets it to 0. A zero therefore
            // does not show whether the description was found, so callers must read the out value
            // only after a true return.
            if (endPointIds.TryGetValue(description, out endPointId))
            {
                return true;
            }

            return false;
        }
    }
}
