/*
 * Holds the version and hardware details stored with a preset archive, and fills in defaults for
 * older archives when OnXmlDeserialization is called through IXmlDeserializationCallback. ToString
 * gives a one-line summary of the same six values, and Show prints them one per line to the
 * console.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Xml.Serialization;

namespace PRIRORA.AudioServer.Presets
{
    [Serializable]
    public class PresetMetadata : FileSerializableObject<PresetMetadata>, IXmlDeserializationCallback
    {
        //Major version changes when the Data changes in serialized archives so that old archives can't be loaded
        public const int CurrentMajorVersion = 1;

        //Minor changes when the information is complete enough to be compatible with earlier data versions
        public const int CurrentMinorVersion = 3;

        /// <summary>
        /// Backing fields behind the public properties, which read and write them with no checks.
        /// </summary>
        private int m_presetDataMajorVersion;
        private int m_presetDataMinorVersion;
        private Model m_model;
        private int m_dspHardwareVariant;
        private string m_systemSoftwareVersion;
        private int m_automationVersion;
        
        public PresetMetadata()
        {
            
        }

        public int DataMajorVersion
        {
            get => m_presetDataMajorVersion;
            set => m_presetDataMajorVersion = value;
        }

        public int DataMinorVersion
        {
            get => m_presetDataMinorVersion;
            set => m_presetDataMinorVersion = value;
        }

        public Model Model
        {
            get => m_model;
            set => m_model = value;
        }

        public int DspHardwareVariant
        {
            get => m_dspHardwareVariant;
            set => m_dspHardwareVariant = value;
        }

        public string SystemSoftwareVersion
        {
            get => m_systemSoftwareVersion;
            set => m_systemSoftwareVersion = value;
        }

        public int AutomationVersion
        {
            get => m_automationVersion;
            set => m_automationVersion = value;
        }

        public void OnXmlDeserialization(object serializer)
        {
            // Only archives tagged major 1 with minor 0 or 1 are patched: a 1.1 archive gets Model
            // L100 and hardware variant 1, replacing whatever was read, while a 1.2 or 2.0 archive
            // keeps its loaded values.
            if (1 == DataMajorVersion && DataMinorVersion < 2)
            {
                Model = Model.L100;
                DspHardwareVariant = 1;
            }
            return;
        }

        public override string ToString()
        {
            // Every value is formatted with its default string form, so a null
            // SystemSoftwareVersion shows as an empty slot.
            return string.Format(
                "MajorVer={0} MinorVer={1} Model={2} DSPHwVar={3} SysVer={4} AutoVer={5}",
                DataMajorVersion, 
                DataMinorVersion, 
                Model, 
                DspHardwareVariant, 
                SystemSoftwareVersion, 
                AutomationVersion);
        }

        /// <summary>
        /// The preamble is put before each line, for example as indentation.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine("{0}Data Major Version: {1}", preamble, DataMajorVersion);
            Console.WriteLine("{0}Data Minor Version: {1}", preamble, DataMinorVersion);
            Console.WriteLine("{0}Model: {1}", preamble, Model);
            Console.WriteLine("{0}Dsp Hardware Variant: {1}", preamble, DspHardwareVariant);
            // SystemSoftwareVersion must be non-null here. TrimEnd removes any mix of trailing
            // carriage-return and line-feed characters, so "2.1\r\n" prints as "2.1".
            Console.WriteLine("{0}System Software Version: {1}",
                preamble,
                SystemSoftwareVersion.TrimEnd(Environment.NewLine.ToCharArray()));
            Console.WriteLine("{0}Automation Version: {1}", preamble, AutomationVersion);
        }
    }
}
