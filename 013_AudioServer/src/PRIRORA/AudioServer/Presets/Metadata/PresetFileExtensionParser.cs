/*
 * Works out a preset's path regularity or effects-rack type from the dot-separated parts of its
 * file name. The name is split into parts that each keep a leading dot. A known final extension
 * (".preset" or ".fxpre") selects a lookup, and the part just before it is the key. The two lookup
 * dictionaries are built once in the static constructor. An unknown key gives NotSet or NoType and
 * an error trace, while a missing or different final extension gives the same default without a
 * trace.
 */
#region Using Directives
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;


#endregion Using Directives

namespace PRIRORA.AudioServer.Presets.Metadata
{

    public class PresetFileExtensionParser
    {
        private static readonly SeverityTraceSource trace;
        /// <summary>
        /// The static constructor fills the lookup fields declared at the bottom of the class
        /// before any instance method can use them.
        /// </summary>
        static PresetFileExtensionParser()
        {
            trace = new SeverityTraceSource( "PresetFileExtensionParser" );
            regularityLookup = PresetPathRegularityHelper.MakeReverseLookup();
            effectsRackTypeLookup = EffectsRackTypeEx.MakeReverseLookupDictionary();
        }

        public EffectsRackType GetEffectsRackTypeFromFileNameExtension(string filePath)
        {
            string[] extensions = SplitExtensions(filePath);
            int count = extensions.Length;

            trace.TraceEvent(TraceEventType.Information, 0, "GetEffectsRackTypeFromFileNameExtension parsing " + filePath);

            // At least two parts are needed. For "abc.fxpre" the parts are ".abc" and ".fxpre", so
            // the base name itself becomes the lookup key.
            if (count >= 2)
            {
                // This is an exact, case-sensitive match, so ".FXPRE" falls through to NoType. For
                // "Mix.x.fxpre" the key tried is ".x", leading dot included.
                if (extensions[count - 1] == ".fxpre")
                {
                    string extension = extensions[count - 2];
                    if (effectsRackTypeLookup.ContainsKey(extension))
                    {
                        return effectsRackTypeLookup[extension];
                    }
                    trace.TraceEvent(TraceEventType.Error, 0, "GetEffectsRackTypeFromFileNameExtension failed to parse FX extension " + extension);
                }
            }
            return EffectsRackType.NoType;
        }


        public AssignerRegularity GetRegularityFromFileNameExtension(string filePath)
        {
            AssignerRegularity regularity = AssignerRegularity.NotSet;

            string[] extensions = SplitExtensions(filePath);
            int count = extensions.Length;

            trace.TraceEvent(TraceEventType.Information, 0, "GetRegularityFromFileNameExtension parsing " + filePath);

            if (count >= 2)
            {
                // Same rule as the FX case. For "Mix.y.preset" the key tried is ".y", and a
                // ".PRESET" name is not recognised.
                if (extensions[count-1] == ".preset") 
                {
                    string extension = extensions[count-2];
                    if (regularityLookup.ContainsKey(extension))
                    {
                        regularity = regularityLookup[extension];
                    }
                    else 
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "GetRegularityFromFileNameExtension failed to parse regularity extension " + extension);
                    }
                }
            }
            return regularity;
        }

        /// <summary>
        /// Returns an empty array for a null path, since Path.GetFileName returns null only then.
        /// Dropping empty entries means "a..b.preset" gives ".a", ".b" and ".preset", and a leading
        /// dot adds no empty part.
        /// </summary>
        static string[] SplitExtensions(string filePath) 
        {
            string fileName = Path.GetFileName(filePath);
            if (fileName == null) {
                return new string[0];
            }

            string[] extensions = fileName.Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries);
            for(int i=0;i<extensions.Length; i++) {
                extensions[i] = "."+extensions[i];
            }
            return extensions;
        }

        /// <summary>
        /// Both dictionaries are keyed by the dotted name part. Their contents come from the
        /// reverse-lookup helpers called in the static constructor.
        /// </summary>
        private static readonly Dictionary<string, AssignerRegularity> regularityLookup;
        private static readonly Dictionary<string, EffectsRackType> effectsRackTypeLookup;
    }
}
