/*
 * Describes a console's hardware for XML serialization: a named, versioned configuration holding
 * its model, its tile and screen layout, and a DSP block of per-effect costs and counts. After
 * deserialization, records older than version 2 get their model derived from the name and their
 * DSP hardware variant set to 1. OrderedTiles gives a row-then-column view of the tiles, and
 * ToString prints a readable summary. The DSP class answers two lookups by effect type, a resource
 * cost and a provided count. Each lookup is a switch from the enum value to one of its properties,
 * with a fallback for types that have no case.
 */
using System;
using System.Text;
using System.Linq;
using System.Xml.Serialization;

using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Root object of the configuration; its public fields and properties map to XML, with
    /// attributes for scalars and child elements for the tile, screen and DSP data.
    /// </summary>
    [Serializable]
    [Obsolete("This class is deprecated, please use RalneRen.ConsoleHardwareConfig instead")]
    public class HardwareConfiguration
    {
        /// <summary>
        /// Version number of the current layout; OnDeserialized compares Version against the
        /// literal 2, so raising this constant alone does not change which records get upgraded.
        /// </summary>
        public const int CurrentVersion = 2;

        /// <summary>
        /// Stored as an attribute; when the XML carries none it stays at the int default of 0,
        /// which counts as older than version 2 in OnDeserialized.
        /// </summary>
        [XmlAttribute]
        public int Version { get; set; }

        /// <summary>
        /// Besides being printed, the name drives the model lookup for pre-version-2 records, where
        /// it must match one of the exact strings such as "L300".
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Written as the enum member's name in an attribute; for records below version 2 it is
        /// overwritten from Name after deserialization.
        /// </summary>
        [XmlAttribute]
        public Model Model { get; set; }

        /// <summary>
        /// XmlElement on an array makes each tile a repeated sibling "Tile" element with no
        /// wrapping element; OrderedTiles and ToString both need this array to be non-null.
        /// </summary>
        [XmlElement(ElementName = "Tile")]
        public Tile[] Tiles;

        /// <summary>
        /// Serialized the same way as repeated "Screen" elements; ToString enumerates it, so a null
        /// array there throws.
        /// </summary>
        [XmlElement(ElementName = "Screen")]
        public Screen[] Screens;

        /// <summary>
        /// Written as a child element named after the field; OnDeserialized and ToString both
        /// dereference it, so it must be present.
        /// </summary>
        public DSP DSP;

        /// <summary>
        /// Excluded from XML because it is only a sorted view derived from Tiles.
        /// </summary>
        [XmlIgnore]
        public Tile[] OrderedTiles
        {
            // Builds a fresh array on every read, so callers that loop over it repeatedly should
            // keep the result.
            get
            {
                // Copies the references into a new array so the sort below leaves the serialized
                // Tiles order untouched.
                var result = (from t in this.Tiles select t).ToArray();

                // Rows descend and columns ascend within a row: tiles at (row 0, col 1), (1, 0),
                // (0, 0) and (1, 2) come out as (1, 0), (1, 2), (0, 0), (0, 1). Array.Sort is not
                // stable, so tiles sharing both row and column may come out in any order.
                Array.Sort(result,
                    (x, y) => x.Row > y.Row ? -1 : x.Row < y.Row ? 1 : x.Column < y.Column ? -1 : x.Column > y.Column ? 1 : 0);

                return result;
            }
        }

        /// <summary>
        /// Callback for serializers that honour OnDeserializedAttribute; it upgrades records whose
        /// Version is below 2 by filling Model and the DSP hardware variant.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // The test reads Version as deserialized; records at version 2 or above keep whatever
            // Model and HardwareVariant the XML supplied.
            if (Version < 2)
            {
                // Exact, case-sensitive match on the full name: "L300" maps to Model.L300, while
                // "l300" or "L300 " fall to Unknown.
                switch (Name)
                {
                // Case order does not matter; each listed name maps to the like-named Model
                // member.
                case "L500": Model = Model.L500; break;
                case "L100": Model = Model.L100; break;
                case "L200": Model = Model.L200; break;
                case "L300": Model = Model.L300; break;
                case "L350": Model = Model.L350; break;
                case "L550": Model = Model.L550; break;
                // Any other name, including null when the attribute was absent, yields Unknown
                // rather than an error.
                default: Model = Model.Unknown;  break;
                }

                // Every upgraded record gets variant 1 regardless of its model; this throws if the
                // XML had no DSP element.
                DSP.HardwareVariant = 1;
            }
        }

        /// <summary>
        /// Builds a multi-line summary: the name, the DSP total, then one line listing every tile
        /// and one listing every screen. For example, a single tile T1 with id 0A at row 1, column
        /// 2 prints " T1::id=0A:row=1:col=2" after the "Tiles:" line. DSP, Tiles and Screens must
        /// all be non-null.
        /// </summary>
        public override string ToString()
        {
            var s = new System.Text.StringBuilder();

            s.AppendFormat("Name={0}", Name);
            s.AppendLine();
            // The double is formatted with the current culture, so the decimal separator can
            // differ between machines, for example 12.5 or 12,5.
            s.AppendFormat("DSP TotalAvailableResource={0}",  DSP.TotalAvailableResource);
            s.AppendLine();

            // The whole tile list lands on a single line, each entry led by a space; the
            // AppendLine after it ends that line.
            s.AppendLine("Tiles:");System.Linq.Enumerable.ToList(Tiles).ForEach(t => s.AppendFormat(" {0}::id={1}:row={2}:col={3}", t.Name, t.HexID, t.Row, t.Column));
            s.AppendLine();

            // Screens print only their row and column, in array order rather than the OrderedTiles
            // order.
            s.AppendLine("Screens:");System.Linq.Enumerable.ToList(Screens).ForEach(sc => s.AppendFormat(" row={0}:col={1}", sc.Row, sc.Column));
            s.AppendLine();

            // The result ends with a newline because of the final AppendLine.
            return s.ToString();
        }
    }

    /// <summary>
    /// Per-effect DSP data as XML attributes: for most effect types, a double cost property named
    /// after the type is paired with an int Num… count, alongside general counts and the total
    /// resource.
    /// </summary>
    [Serializable]
    [Obsolete("This class is deprecated, please use RalneRen.DspContract instead")]
    public class DSP
    {
        /// <summary>
        /// Set to 1 by HardwareConfiguration.OnDeserialized for configurations below version 2;
        /// otherwise taken as read.
        /// </summary>
        [XmlAttribute]
        public int HardwareVariant { get; set; }
        /// <summary>
        /// This run of counts, through NumBuses, has no EffectsRackType key, so neither lookup
        /// below returns them.
        /// </summary>
        [XmlAttribute]
        public int NumSampleMeters { get; set; }
        [XmlAttribute]
        public int NumAdders { get; set; }
        [XmlAttribute]
        public int NumFaders { get; set; }
        [XmlAttribute]
        public int NumEQs { get; set; }
        [XmlAttribute]
        public int NumAllPasses { get; set; }
        [XmlAttribute]
        public int NumComps { get; set; }
        [XmlAttribute]
        public int NumGates { get; set; }
        [XmlAttribute]
        public int NumLongDelays { get; set; }
        [XmlAttribute]
        public int NumBuses { get; set; }
        /// <summary>
        /// The budget printed by HardwareConfiguration.ToString; DspResourceCost also uses it to
        /// price effect types it has no case for.
        /// </summary>
        [XmlAttribute]
        public double TotalAvailableResource { get; set; }
        /// <summary>
        /// The cost returned for EffectsRackType.NoType. No matching Num… count exists, so
        /// NumProvidedFX returns 0 for None.
        /// </summary>
        [XmlAttribute]
        public double NoType { get; set; }
        /// <summary>
        /// From here on each effect cost is followed by its Num… count; adding an effect type means
        /// adding both properties and a case in each switch below.
        /// </summary>
        [XmlAttribute]
        public double GraphicEQ { get; set; }
        [XmlAttribute]
        public int NumGraphicEQs { get; set; }
        [XmlAttribute]
        public double Reverb { get; set; }
        [XmlAttribute]
        public int NumReverbs { get; set; }
        [XmlAttribute]
        public double DeEsser { get; set; }
        [XmlAttribute]
        public int NumDeEssers { get; set; }
        [XmlAttribute]
        public double ParametricEQ { get; set; }
        [XmlAttribute]
        public int NumParametricEQs { get; set; }
        [XmlAttribute]
        public double Parametric6EQ { get; set; }
        [XmlAttribute]
        public int NumParametric6EQs { get; set; }
        [XmlAttribute]
        public double BusComp { get; set; }
        [XmlAttribute]
        public int NumBusComps { get; set; }
        [XmlAttribute]
        public double SimpleDelay { get; set; }
        [XmlAttribute]
        public int NumSimpleDelays { get; set; }
        [XmlAttribute]
        public double ShortSimpleDelay { get; set; }
        [XmlAttribute]
        public int NumShortSimpleDelays { get; set; }
        [XmlAttribute]
        public double MultiTapDelay { get; set; }
        [XmlAttribute]
        public int NumMultiTapDelays { get; set; }
        [XmlAttribute]
        public double Multi4TapDelay { get; set; }
        [XmlAttribute]
        public int NumMulti4TapDelays { get; set; }
        [XmlAttribute]
        public double Multi2TapDelay { get; set; }
        [XmlAttribute]
        public int NumMulti2TapDelays { get; set; }
        [XmlAttribute]
        public double DynamicEQ { get; set; }
        [XmlAttribute]
        public int NumDynamicEQs { get; set; }
        [XmlAttribute]
        public double DynamicEQ2 { get; set; }
        [XmlAttribute]
        public int NumDynamicEQ2s { get; set; }
        [XmlAttribute]
        public double DynamicEQ1 { get; set; }
        [XmlAttribute]
        public int NumDynamicEQ1s { get; set; }
        [XmlAttribute]
        public double FuncGen { get; set; }
        [XmlAttribute]
        public int NumFuncGens { get; set; }
        [XmlAttribute]
        public double ChorusVocal { get; set; }
        [XmlAttribute]
        public int NumChorusVocals { get; set; }
        [XmlAttribute]
        public double ChorusGuitar { get; set; }
        [XmlAttribute]
        public int NumChorusGuitars { get; set; }
        [XmlAttribute]
        public double ChorusStereo { get; set; }
        [XmlAttribute]
        public int NumChorusStereos { get; set; }
        [XmlAttribute]
        public double ChorusBandSplit { get; set; }
        [XmlAttribute]
        public int NumChorusBandSplits { get; set; }
        [XmlAttribute]
        public double DeNoiser { get; set; }
        [XmlAttribute]
        public int NumDeNoisers { get; set; }
        [XmlAttribute]
        public double PhaserClassic { get; set; }
        [XmlAttribute]
        public int NumPhaserClassics { get; set; }
        [XmlAttribute]
        public double FlangerClassic { get; set; }
        [XmlAttribute]
        public int NumFlangerClassics { get; set; }
        [XmlAttribute]
        public double FlangerEnvelope { get; set; }
        [XmlAttribute]
        public int NumFlangerEnvelopes { get; set; }
        [XmlAttribute]
        public double FlangerBandsplit { get; set; }
        [XmlAttribute]
        public int NumFlangerBandsplits { get; set; }
        [XmlAttribute]
        public double FlangerPanning { get; set; }
        [XmlAttribute]
        public int NumFlangerPannings { get; set; }
        [XmlAttribute]
        public double ListenMicComp { get; set; }
        [XmlAttribute]
        public int NumListenMicComps { get; set; }
        [XmlAttribute]
        public double PitchShifter { get; set; }
        [XmlAttribute]
        public int NumPitchShifters { get; set; }
        [XmlAttribute]
        public double VHD { get; set; }
        [XmlAttribute]
        public int NumVHDs { get; set; }
        [XmlAttribute]
        public double TransientShaper { get; set; }
        [XmlAttribute]
        public int NumTransientShapers { get; set; }
        [XmlAttribute]
        public double Enhancer { get; set; }
        [XmlAttribute]
        public int NumEnhancers { get; set; }
        [XmlAttribute]
        public double RTA { get; set; }
        [XmlAttribute]
        public int NumRTAs { get; set; }
        [XmlAttribute]
        public double FFTAnalyser { get; set; }
        [XmlAttribute]
        public int NumFFTAnalysers { get; set; }
        [XmlAttribute]
        public double ReverbGated { get; set; }
        [XmlAttribute]
        public int NumReverbGateds { get; set; }
        [XmlAttribute]
        public double ReverbHall { get; set; }
        [XmlAttribute]
        public int NumReverbHalls { get; set; }
        [XmlAttribute]
        public double ReverbHallRecordingRoom { get; set; }
        [XmlAttribute]
        public int NumReverbHallRecordingRooms { get; set; }
        [XmlAttribute]
        public double ReverbHallStadium { get; set; }
        [XmlAttribute]
        public int NumReverbHallStadiums { get; set; }
        [XmlAttribute]
        public double ReverbHallCathedral { get; set; }
        [XmlAttribute]
        public int NumReverbHallCathedrals { get; set; }
        [XmlAttribute]
        public double ReverbHallTight { get; set; }
        [XmlAttribute]
        public int NumReverbHallTights { get; set; }
        [XmlAttribute]
        public double ReverbHallAmbient { get; set; }
        [XmlAttribute]
        public int NumReverbHallAmbients { get; set; }
        [XmlAttribute]
        public double ReverbPlate { get; set; }
        [XmlAttribute]
        public int NumReverbPlates { get; set; }
        [XmlAttribute]
        public double FENLEDEXMeter { get; set; }
        [XmlAttribute]
        public int NumFENLEDEXMeters { get; set; }
        [XmlAttribute]
        public double AutoGain4 { get; set; }
        [XmlAttribute]
        public int NumAutoGain4s { get; set; }
        [XmlAttribute]
        public double AutoGain8 { get; set; }
        [XmlAttribute]
        public int NumAutoGain8s { get; set; }
        [XmlAttribute]
        public double AutoGain12 { get; set; }
        [XmlAttribute]
        public int NumAutoGain12s { get; set; }
        [XmlAttribute]
        public double DrawEQ { get; set; }
        [XmlAttribute]
        public int NumDrawEQs { get; set; }
        [XmlAttribute]
        public double MultiBandComp { get; set; }
        [XmlAttribute]
        public int NumMultiBandComps { get; set; }
        [XmlAttribute]
        public double RackGate { get; set; }
        [XmlAttribute]
        public int NumRackGates { get; set; }
        [XmlAttribute]
        public double ReverbDegen { get; set; }
        [XmlAttribute]
        public int NumReverbDegens { get; set; }
        [XmlAttribute]
        public double LissajousPhaseScope { get; set; }
        [XmlAttribute]
        public int NumLissajousPhaseScopes { get; set; }
        [XmlAttribute]
        public double JellyfishPhaseScope { get; set; }
        [XmlAttribute]
        public int NumJellyfishPhaseScopes { get; set; }
        [XmlAttribute]
        public double AmpCab { get; set; }
        [XmlAttribute]
        public int NumAmpCabs { get; set; }
        [XmlAttribute]
        public double BassAmp { get; set; }
        [XmlAttribute]
        public int NumBassAmps { get; set; }
        [XmlAttribute]
        public double TapeEcho { get; set; }
        [XmlAttribute]
        public int NumTapeEchos { get; set; }
        /// <summary>
        /// The property is spelled MEq8 while the enum member is MEQ8; the switches connect the
        /// two, and the XML attribute name follows the property spelling.
        /// </summary>
        [XmlAttribute]
        public double MEq8 { get; set; }
        [XmlAttribute]
        public int NumMEq8s { get; set; }
        [XmlAttribute]
        public double MEq16 { get; set; }
        [XmlAttribute]
        public int NumMEq16s { get; set; }
        [XmlAttribute]
        public double MEq24 { get; set; }
        [XmlAttribute]
        public int NumMEq24s { get; set; }
        [XmlAttribute]
        public double PingPongDelay { get; set; }
        [XmlAttribute]
        public int NumPingPongDelays { get; set; }
        [XmlAttribute]
        public double StereoMonitoring { get; set; }
        [XmlAttribute]
        public int NumStereoMonitorings { get; set; }
        [XmlAttribute]
        public double MultiFormatMonitoring { get; set; }
        [XmlAttribute]
        public int NumMultiFormatMonitorings { get; set; }

        /// <summary>
        /// Returns the stored cost for the given effect type through a one-to-one switch; the value
        /// is whatever the XML held, or 0 if the attribute was absent.
        /// </summary>
        public double DspResourceCost(EffectsRackType effectsRackType)
        {
            switch (effectsRackType)
            {
            // NoType is priced from its own property rather than falling to the default below.
            case EffectsRackType.NoType: return NoType;
            case EffectsRackType.GraphicEQ: return GraphicEQ;
            case EffectsRackType.Reverb: return Reverb;
            case EffectsRackType.DeEsser: return DeEsser;
            case EffectsRackType.ParametricEQ: return ParametricEQ;
            case EffectsRackType.Parametric6EQ: return Parametric6EQ;
            case EffectsRackType.BusComp: return BusComp;
            case EffectsRackType.SimpleDelay: return SimpleDelay;
            case EffectsRackType.ShortSimpleDelay: return ShortSimpleDelay;
            case EffectsRackType.MultiTapDelay: return MultiTapDelay;
            case EffectsRackType.Multi4TapDelay: return Multi4TapDelay;
            case EffectsRackType.Multi2TapDelay: return Multi2TapDelay;
            case EffectsRackType.DynamicEQ: return DynamicEQ;
            case EffectsRackType.DynamicEQ2: return DynamicEQ2;
            case EffectsRackType.DynamicEQ1: return DynamicEQ1;
            case EffectsRackType.FuncGen: return FuncGen;
            case EffectsRackType.ChorusVocal: return ChorusVocal;
            case EffectsRackType.ChorusGuitar: return ChorusGuitar;
            case EffectsRackType.ChorusStereo: return ChorusStereo;
            case EffectsRackType.ChorusBandSplit: return ChorusBandSplit;
            case EffectsRackType.DeNoiser: return DeNoiser;
            case EffectsRackType.PhaserClassic: return PhaserClassic;
            case EffectsRackType.FlangerClassic: return FlangerClassic;
            case EffectsRackType.FlangerEnvelope: return FlangerEnvelope;
            case EffectsRackType.FlangerBandsplit: return FlangerBandsplit;
            case EffectsRackType.FlangerPanning: return FlangerPanning;
            case EffectsRackType.ListenMicComp: return ListenMicComp;
            case EffectsRackType.PitchShifter: return PitchShifter;
            case EffectsRackType.VHD: return VHD;
            case EffectsRackType.TransientShaper: return TransientShaper;
            case EffectsRackType.Enhancer: return Enhancer;
            case EffectsRackType.RTA: return RTA;
            case EffectsRackType.FFTAnalyser: return FFTAnalyser;
            case EffectsRackType.ReverbGated: return ReverbGated;
            case EffectsRackType.ReverbHall: return ReverbHall;
            case EffectsRackType.ReverbHallRecordingRoom: return ReverbHallRecordingRoom;
            case EffectsRackType.ReverbHallStadium: return ReverbHallStadium;
            case EffectsRackType.ReverbHallCathedral: return ReverbHallCathedral;
            case EffectsRackType.ReverbHallTight: return ReverbHallTight;
            case EffectsRackType.ReverbHallAmbient: return ReverbHallAmbient;
            case EffectsRackType.ReverbPlate: return ReverbPlate;
            case EffectsRackType.FENLEDEXMeter: return FENLEDEXMeter;
            case EffectsRackType.AutoGain4: return AutoGain4;
            case EffectsRackType.AutoGain8: return AutoGain8;
            case EffectsRackType.AutoGain12: return AutoGain12;
            case EffectsRackType.DrawEQ: return DrawEQ;
            case EffectsRackType.MultiBandComp: return MultiBandComp;
            case EffectsRackType.RackGate: return RackGate;
            case EffectsRackType.ReverbDegen: return ReverbDegen;
            case EffectsRackType.LissajousPhaseScope: return LissajousPhaseScope;
            case EffectsRackType.JellyfishPhaseScope: return JellyfishPhaseScope;
            case EffectsRackType.AmpCab: return AmpCab;
            case EffectsRackType.BassAmp: return BassAmp;
            case EffectsRackType.TapeEcho: return TapeEcho;
            case EffectsRackType.MEQ8: return MEq8;
            case EffectsRackType.MEQ16: return MEq16;
            case EffectsRackType.MEQ24: return MEq24;
            case EffectsRackType.PingPongDelay: return PingPongDelay;
            case EffectsRackType.StereoMonitoring: return StereoMonitoring;
            case EffectsRackType.MultiFormatMonitoring: return MultiFormatMonitoring;
            // Any type without a case above costs 100 times the whole budget: a total of 12.5
            // gives 1250, which exceeds the total whenever the total is positive.
            default: return TotalAvailableResource * 100.0;
            }
        }

        /// <summary>
        /// Returns how many instances of the given effect type the DSP provides, read from the
        /// matching Num… property; it mirrors DspResourceCost case for case except NoType.
        /// </summary>
        public int NumProvidedFX(EffectsRackType effectsRackType)
        {
            switch (effectsRackType)
            {
            case EffectsRackType.GraphicEQ: return NumGraphicEQs;
            case EffectsRackType.Reverb: return NumReverbs;
            case EffectsRackType.DeEsser: return NumDeEssers;
            case EffectsRackType.ParametricEQ: return NumParametricEQs;
            case EffectsRackType.Parametric6EQ: return NumParametric6EQs;
            case EffectsRackType.BusComp: return NumBusComps;
            case EffectsRackType.SimpleDelay: return NumSimpleDelays;
            case EffectsRackType.ShortSimpleDelay: return NumShortSimpleDelays;
            case EffectsRackType.MultiTapDelay: return NumMultiTapDelays;
            case EffectsRackType.Multi4TapDelay: return NumMulti4TapDelays;
            case EffectsRackType.Multi2TapDelay: return NumMulti2TapDelays;
            case EffectsRackType.DynamicEQ: return NumDynamicEQs;
            case EffectsRackType.DynamicEQ2: return NumDynamicEQ2s;
            case EffectsRackType.DynamicEQ1: return NumDynamicEQ1s;
            case EffectsRackType.FuncGen: return NumFuncGens;
            case EffectsRackType.ChorusVocal: return NumChorusVocals;
            case EffectsRackType.ChorusGuitar: return NumChorusGuitars;
            case EffectsRackType.ChorusStereo: return NumChorusStereos;
            case EffectsRackType.ChorusBandSplit: return NumChorusBandSplits;
            case EffectsRackType.DeNoiser: return NumDeNoisers;
            case EffectsRackType.PhaserClassic: return NumPhaserClassics;
            case EffectsRackType.FlangerClassic: return NumFlangerClassics;
            case EffectsRackType.FlangerEnvelope: return NumFlangerEnvelopes;
            case EffectsRackType.FlangerBandsplit: return NumFlangerBandsplits;
            case EffectsRackType.FlangerPanning: return NumFlangerPannings;
            case EffectsRackType.ListenMicComp: return NumListenMicComps;
            case EffectsRackType.PitchShifter: return NumPitchShifters;
            case EffectsRackType.VHD: return NumVHDs;
            case EffectsRackType.TransientShaper: return NumTransientShapers;
            case EffectsRackType.Enhancer: return NumEnhancers;
            case EffectsRackType.RTA: return NumRTAs;
            case EffectsRackType.FFTAnalyser: return NumFFTAnalysers;
            case EffectsRackType.ReverbGated: return NumReverbGateds;
            case EffectsRackType.ReverbHall: return NumReverbHalls;
            case EffectsRackType.ReverbHallRecordingRoom: return NumReverbHallRecordingRooms;
            case EffectsRackType.ReverbHallStadium: return NumReverbHallStadiums;
            case EffectsRackType.ReverbHallCathedral: return NumReverbHallCathedrals;
            case EffectsRackType.ReverbHallTight: return NumReverbHallTights;
            case EffectsRackType.ReverbHallAmbient: return NumReverbHallAmbients;
            case EffectsRackType.ReverbPlate: return NumReverbPlates;
            case EffectsRackType.FENLEDEXMeter: return NumFENLEDEXMeters;
            case EffectsRackType.AutoGain4: return NumAutoGain4s;
            case EffectsRackType.AutoGain8: return NumAutoGain8s;
            case EffectsRackType.AutoGain12: return NumAutoGain12s;
            case EffectsRackType.DrawEQ: return NumDrawEQs;
            case EffectsRackType.MultiBandComp: return NumMultiBandComps;
            case EffectsRackType.RackGate: return NumRackGates;
            case EffectsRackType.ReverbDegen: return NumReverbDegens;
            case EffectsRackType.LissajousPhaseScope: return NumLissajousPhaseScopes;
            case EffectsRackType.JellyfishPhaseScope: return NumJellyfishPhaseScopes;
            case EffectsRackType.AmpCab: return NumAmpCabs;
            case EffectsRackType.BassAmp: return NumBassAmps;
            case EffectsRackType.TapeEcho: return NumTapeEchos;
            case EffectsRackType.MEQ8: return NumMEq8s;
            case EffectsRackType.MEQ16: return NumMEq16s;
            case EffectsRackType.MEQ24: return NumMEq24s;
            case EffectsRackType.PingPongDelay: return NumPingPongDelays;
            case EffectsRackType.StereoMonitoring: return NumStereoMonitorings;
            case EffectsRackType.MultiFormatMonitoring: return NumMultiFormatMonitorings;
            // Unlisted types report 0 available instances, unlike DspResourceCost, which prices
            // them at 100 times the budget.
            default: return 0;
            }
        }
    }
}
