/*
 * Holds one display's saved configuration alongside the values found when displays are detected at
 * run time. XmlSerializer writes and reads only the public properties without XmlIgnore, so the
 * detection results (index, device name, bounds, current rotation, native size, touch start ID)
 * exist only in memory and keep their defaults after deserialization until detection fills them
 * in. Two trace methods send the detected and the configured values to a TraceSource.
 * GetVerboseDebugString builds both into one text block, Show prints it, and IsDifferent compares
 * layout against a newer snapshot.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    public class ScreenSettings
    {
        /// <summary>
        /// Serialized with a default of 25, so a file without this element still gets 25 after
        /// deserialization.
        /// </summary>
        public int BrightnessDelay { get; set; } = 25;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor, and declaring one explicitly
        /// keeps it if other constructors are added.
        /// </summary>
        public ScreenSettings()
        {
        }

        public ScreenID Id { get; set; }

        public string Name { get; set; }

        public string DeviceId { get; set; }

        public string DisplayAdaptorDevice { get; set; }

        public bool IsPhysicallyInternal { get; set; }

        /// <summary>
        /// XmlIgnore keeps this property out of the XML in both directions.
        /// </summary>
        [XmlIgnore]
        public string DeviceName { get; set; }

        [XmlIgnore]
        public uint DeviceIndex { get; set; }

        public bool Primary { get; set; }

  		[XmlIgnore]
  		public uint    NativeWidth { get; set; }

        [XmlIgnore]
        public uint    NativeHeight { get; set; }

        public bool TouchEnabled { get; set; }

        [XmlIgnore]
        public int StartTouchId { get; set; }

        public bool     BrightnessEnabled { get; set; }
        /// <summary>
        /// Nothing in this class checks that the lower limit stays at or below the upper limit.
        /// </summary>
        public uint     UpperBrightnessLimit { get; set; }
        public uint     LowerBrightnessLimit { get; set; }

        // This section is for the results of the display detection...

        [XmlIgnore]
        public int Index { get; set; }

        [XmlIgnore]
        public string DeviceString { get; set; }

        [XmlIgnore]
        public Rectangle Bounds { get; set; }

        [XmlIgnore]
        public DisplayConfigRotation Rotation { get; set; }

        /// <summary>
        /// This is the serialized rotation the configuration asks for, as opposed to Rotation,
        /// which holds the detected orientation and is not persisted.
        /// </summary>
        public DisplayConfigRotation DesiredRotation { get; set; }

        [XmlIgnore]
        public bool ShouldRotate { get; set; }

        public PowerState StandbyPowerState { get; set; }

        [XmlIgnore]
        public bool SupportsVCPPowerStates => StandbyPowerState != 0;

        public bool TurnOffOnStandby { get; set; }

        public bool TurnOffOnHibernate { get; set; }

        public DisplayConfigVideoOutputTechnology ConnectionType { get; set; }

        public uint ConnectionIndex { get; set; }

        /// <summary>
        /// If the XML has no matching element, these arrays stay null, and nothing in this class
        /// reads them.
        /// </summary>
        public DigitizerSettings[] DigitizerFilters { get; set; }

        public HibernationSettings[] HibernationConfiguration { get; set; }

        public bool SkipForceNativeResolution { get; set; }

        /// <summary>
        /// Writes the detection-phase values as separate Information events with ID 0, one per
        /// line, so they can be filtered together. A null traceSource throws on the first call.
        /// </summary>
        public void TraceDetectedSettings(TraceSource traceSource)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Index                :{Index}");
            traceSource.TraceEvent(TraceEventType.Information, 0, "  DeviceName           :" + DeviceName);
            traceSource.TraceEvent(TraceEventType.Information, 0, "  DeviceId             :" + DeviceId);
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  IsPhysicallyExternal :{IsPhysicallyInternal}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  DeviceIndex          :{DeviceIndex}");
            traceSource.TraceEvent(TraceEventType.Information, 0, "  DeviceString         :" + DeviceString);
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Rotation             :{Rotation}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Connection Type      :{ConnectionType}, {ConnectionIndex}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Position             :{Bounds.X},{Bounds.Y}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Resolution           :{Bounds.Width}x{Bounds.Height}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Native               :{NativeWidth}x{NativeHeight}");
        }

        /// <summary>
        /// Writes the persisted configuration values, plus the derived VCP flag, in the same
        /// one-event-per-line form as the detected-settings trace.
        /// </summary>
        public void TraceConfigurationSettings(TraceSource traceSource)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "  DeviceId          :" + DeviceId);
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Id                :{Id}");
            traceSource.TraceEvent(TraceEventType.Information, 0, "  Name              :" + Name);
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Primary           :{Primary}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  DesiredRotation   :{DesiredRotation} ");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  TouchEnabled      :{TouchEnabled}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  StartTouchId      :{StartTouchId}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  Brightness        :Enabled:{BrightnessEnabled} LowerLim:{LowerBrightnessLimit} UpperLim:{UpperBrightnessLimit}");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  PowerState        :Enabled:{SupportsVCPPowerStates} ");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  TurnOffOnStandby  :{TurnOffOnStandby} ");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  TurnOffOnHibernate:{TurnOffOnHibernate} ");
            traceSource.TraceEvent(TraceEventType.Information, 0, $"  StandbyPowerState :{StandbyPowerState} ");
        }

        /// <summary>
        /// A null preamble is treated as empty by both interpolation and concatenation, so lines
        /// then start at the label. With "  ", every line is indented two spaces. Each line ends in
        /// CRLF whatever the platform.
        /// </summary>
        public string GetVerboseDebugString(string preamble = null)
        {
            var sb = new StringBuilder();

            sb.Append($"{preamble}Index                :{Index}\r\n");
            sb.Append($"{preamble}Id                   :{Id}\r\n");
            sb.Append(preamble + "Name                 :" + Name + "\r\n");
            sb.Append(preamble + "DeviceString         :" + DeviceString + "\r\n");
            sb.Append(preamble + "DeviceName           :" + DeviceName + "\r\n");
            sb.Append(preamble + "DeviceId             :" + DeviceId + "\r\n");
            sb.Append($"{preamble}IsPhysicallyExternal :{IsPhysicallyInternal}\r\n");

            sb.Append($"{preamble}DesiredRotation      :{DesiredRotation} \r\n");
            sb.Append($"{preamble}Position             :{Bounds.X},{Bounds.Y}\r\n");
            sb.Append($"{preamble}Size                 :{Bounds.Width},{Bounds.Height}\r\n");
            sb.Append(preamble + "DeviceId             :" + DeviceId + "\r\n");
            sb.Append($"{preamble}Primary              :{Primary}\r\n");
            sb.Append($"{preamble}TouchEnabled         :{TouchEnabled}\r\n");
            sb.Append($"{preamble}StartTouchId         :{StartTouchId}\r\n");

            sb.Append($"{preamble}Brightness           :Enabled:{BrightnessEnabled} LowerLim:{LowerBrightnessLimit} UpperLim:{UpperBrightnessLimit}\r\n");
            sb.Append($"{preamble}PowerState           :Enabled:{SupportsVCPPowerStates} \r\n");         
            sb.Append($"{preamble}TurnOffOnStandby     :{TurnOffOnStandby} \r\n");
            sb.Append($"{preamble}TurnOffOnHibernate   :{TurnOffOnHibernate} \r\n");
            sb.Append($"{preamble}StandbyPowerState    :{StandbyPowerState} \r\n");
            sb.Append($"{preamble}SkipForceNativeRes   :{SkipForceNativeResolution} \r\n");

            return sb.ToString();
        }

        /// <summary>
        /// Writes the same text as GetVerboseDebugString to the console. Because WriteLine adds its
        /// own newline, a blank line follows the block.
        /// </summary>
        public void Show(string preamble = null)
        {
            Console.WriteLine(GetVerboseDebugString(preamble));
        }

        /// <summary>
        /// Only the detected Bounds and Rotation are compared, so changes to name, touch,
        /// brightness or power settings alone return false. Rectangle equality checks X, Y, Width
        /// and Height. For example, 0,0,1920x1080 against 1920,0,1920x1080 returns true. A null
        /// newSettings throws.
        /// </summary>
        public bool IsDifferent(ScreenSettings newSettings)
        {
            if (newSettings.Bounds != Bounds ||
                newSettings.Rotation != Rotation)
            {
                return true;
            }

            return false;
        }
    }
}
