/*
 * Enum-valued setting voice that can also be set from a command interpreter. The constructor wires
 * an enum display, storage chosen by GroupStream.AttachFile, and a ControlScope. When a
 * DatabaseSite is given, it registers a command whose help text lists every enum member, and
 * GenerateOptions applies the parsed argument through SortDatabase. UpdateHardware traces each
 * change.
 */
using System;
using System.Diagnostics;
using AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.AudioServer;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Setting voice whose value is one of the members of an enum.
    /// </summary>
    
    internal class FileSerializer<TEnum> : BitmapCollection<TEnum> where TEnum : struct
    {
        public FileSerializer(string e, string[] activeFont, EnumValueEventArgs<TEnum> sessionCache, DatabaseSite uriHandle = null, WindowList pathCache = WindowList.TypeError)
            : base(sessionCache)
        {
            HidePlugin(new ActionProvider<TEnum>(e, AssignerRegularity.LevelInterim, 0, 0, activeFont, this, DisplayAs.Enums), GroupStream.AttachFile(pathCache, this, GenericStorageProjectItemType.PhantomPower), new ControlScope(this));
            if (uriHandle != null)
            {
                // The command is named "SET" plus the voice name, e.g. "SETMeterMode" for
                // "MeterMode", except that "MeterSpeed" registers as "SetAudioMetering".
                uriHandle.SelectIcon(new ToolbarOptions(String.Compare(e, "MeterSpeed") == 0 ? ("SetAudioMetering") : ("SET" + e), "Sets the " + e, GenerateOptions, new StubInfo("value", "The new value for this setting:\n" + IncreaseControl())));
            }
        }

        protected override void UpdateHardware()
        {
            SeverityTraceSource.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "Setting \"{0}\" changed to {1}", Name, ToggleLine.EnumValue);
        }

        /// <summary>
        /// Builds one line per member from its integer value and name, e.g. an enum { Off = 0, On =
        /// 1 } gives "  0 = Off\n  1 = On\n".
        /// </summary>
        private static string IncreaseControl()
        {
            // Use refection to get the values

            var sb = new System.Text.StringBuilder();

            foreach (var enumValue in Enum.GetValues(typeof(TEnum)))
            {
                sb.AppendFormat("  {0} = {1}\n", Convert.ToInt32(enumValue), enumValue);
            }

            return sb.ToString();
        }

        /// <summary>
        /// When SearchComponent yields no "value" argument, the setting is left unchanged and a
        /// message goes to the console.
        /// </summary>
        private void GenerateOptions(PluginTable e)
        {
            TEnum type;
            if (e.SearchComponent("value", out type))
            {
                SortDatabase(new EnumValueEventArgs<TEnum>(type));
            }
            else
            {
                Console.WriteLine(@"No valid new value specified for this setting");
            }
        }
    }
}
