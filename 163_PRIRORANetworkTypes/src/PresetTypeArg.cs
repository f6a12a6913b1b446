/*
 * Maps a preset path element to the automation sections it covers, and defines the serializable
 * arguments that describe a preset's type and its file-navigator notes. GetAutoSections returns a
 * new array on every call, so callers can change it freely. PresetTypeArg keeps every value in a
 * private data-member field behind a plain property, and its ToString renders those values for
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes
{
    // extension methods for helping with preset paths
    public static class PresetPathElemHelper
    {
        /// <summary>
        /// Group elements expand to their parts: Equaliser gives EQ and Filter, Dynamics gives
        /// Compressor and Gate, and Fader also brings Solo.
        /// </summary>
        public static AutoSection[] GetAutoSections(this PresetPathElem pathElem)
        {
            switch (pathElem)
            {
                case PresetPathElem.Fader:
                    {
                        return new[] { AutoSection.Fader, AutoSection.Solo };
                    }
                case PresetPathElem.Equaliser:
                    {
                        return new[] { AutoSection.EQ, AutoSection.Filter };
                    }
                case PresetPathElem.EqualiserBands:
                    {
                        return new[] { AutoSection.EQ };
                    }
                case PresetPathElem.EqualiserFilters:
                    {
                        return new[] { AutoSection.Filter };
                    }
                case PresetPathElem.Dynamics:
                    {
                        return new[] { AutoSection.Compressor, AutoSection.Gate };
                    }
                case PresetPathElem.Compressor:
                    {
                        return new[] { AutoSection.Compressor };
                    }
                case PresetPathElem.Gate:
                    {
                        return new[] { AutoSection.Gate };
                    }
                case PresetPathElem.DelayTime:
                    {
                        return new[] { AutoSection.Delay };
                    }
                case PresetPathElem.DelayFilter:
                    {
                        return new[] { AutoSection.AllPassFilter };
                    }
                // Flow covers no automation section, so it yields an empty array instead of
                // falling through to the default case.
                case PresetPathElem.Flow:
                    {
                        return new AutoSection[] { };
                    }
                case PresetPathElem.Panner:
                    {
                        return new[] { AutoSection.Panning };
                    }
                case PresetPathElem.Input:
                    {
                        return new[] { AutoSection.Input };
                    }
                case PresetPathElem.MuteGroupVca:
                    {
                        return new[] { AutoSection.VcaGrouping };
                    }
                case PresetPathElem.Inserts:
                    {
                        return new[] { AutoSection.Inserts };
                    }
                // WholePath lists thirteen sections, from Input through Output, and it is the only
                // case that includes Labels and Output.
                case PresetPathElem.WholePath:
                    {
                        return new[]
                        {
                            AutoSection.Input,
                            AutoSection.Labels,
                            AutoSection.Delay,
                            AutoSection.Filter,
                            AutoSection.AllPassFilter,
                            AutoSection.EQ,
                            AutoSection.Compressor,
                            AutoSection.Gate,
                            AutoSection.Inserts,
                            AutoSection.Fader,
                            AutoSection.Panning,
                            AutoSection.VcaGrouping,
                            AutoSection.Output
                        };
                    }
                // None and any unlisted value write the value to the console and return a
                // one-element array whose only element is AutoSection's default zero value, not an
                // empty array.
                case PresetPathElem.None:
                default:
                    {
                        Console.WriteLine("PresetEnumHelper: Bad preset type: " + pathElem);
                        return new AutoSection[1];
                    }
            }
        }
    }

    /// <summary>
    /// Each field is a private data member, so serialization goes through the fields, and the
    /// properties only read and write them.
    /// </summary>
    [DataContract]
    public class PresetTypeArg
    {
        [DataMember]
        private PresetDataType m_presetDataType;

        [DataMember]
        private PresetPathElem m_PathElemType;
        
        [DataMember]
        private EffectsRackType m_PresetFXElem;

        [DataMember]
        private AssignerRegularity m_presetRegularity;

        [DataMember]
        private int m_presetRegular;

        [DataMember]
        private List<int> m_presetRackSlotRegulars;

        [DataMember]
        private List<int> m_presetRackRegulars;

        /// <summary>
        /// The parameterless constructor sets nothing, so the enums start at their zero values,
        /// PresetRegular at 0 and both lists at null.
        /// </summary>
        public PresetTypeArg()
        {
        }

        public PresetDataType CurrentPresetDataType
        {
            get { return m_presetDataType; }
            set { m_presetDataType = value;}
        }
        
        public PresetPathElem PathElemType
        {
            get { return m_PathElemType; }
            set { m_PathElemType = value; }
        }

        public EffectsRackType PresetFxType
        {
            get { return m_PresetFXElem; }
            set { m_PresetFXElem = value; }
        }

        public AssignerRegularity PresetRegularity
        {
            get { return m_presetRegularity; }
            set { m_presetRegularity = value; }
        }

        public Int32 PresetRegular
        {
            get { return m_presetRegular; }
            set { m_presetRegular = value; }
        }

        public List<Int32> PresetRackSlotRegulars
        {
            get { return m_presetRackSlotRegulars; }
            set { m_presetRackSlotRegulars = value; }
        }

        public List<Int32> PresetRackRegulars
        {
            get { return m_presetRackRegulars; }
            set { m_presetRackRegulars = value; }
        }
        
        /// <summary>
        /// Builds one line of labelled values in a fixed order, with the enums printed by name.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("DataType:").Append( CurrentPresetDataType );
            sb.Append(" PathElemType:").Append(PathElemType);
            sb.Append(" PresetRegularity ").Append(PresetRegularity);
            sb.Append(" PresetRegular ").Append(PresetRegular);
            sb.Append(" PresetFxType: ").Append(PresetFxType);
            sb.Append(" PresetRackSlotRegulars:[");
            // A null list prints as empty brackets. Otherwise each number is followed by a space,
            // so the list 3, 7 renders as PresetRackSlotRegulars:[3 7 ].
            if (PresetRackSlotRegulars != null)
            {
                foreach (var i in PresetRackSlotRegulars)
                {
                    sb.Append(i + " ");
                }
            }
            sb.Append("]");
            sb.Append(" PresetRackRegulars:[");

            if (PresetRackRegulars != null)
            {
                foreach (var i in PresetRackRegulars)
                {
                    sb.Append(i + " ");
                }
            }
            sb.Append("]");

            return sb.ToString();
        }
    }

    /// <summary>
    /// Adds free-text preset notes to the file navigator arguments, serialized through the private
    /// field.
    /// </summary>
    [DataContract]
    public class PresetNavigatorAssignerArgs : FileNavigatorAssignerArgs
    {
        [DataMember]
        private string m_presetNotes;

        public PresetNavigatorAssignerArgs()
        {
        }

        public string PresetNotes
        {
            get { return m_presetNotes; }
            set { m_presetNotes = value; }
        }
    }
}
