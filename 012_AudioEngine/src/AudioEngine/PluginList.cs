/*
 * Represents one external card on a given port and keeps the version status shown for it up to
 * date. The constructor creates a ProjectSite that displays the version row and a DatabaseList
 * export function for the same port, then clears the display. InsertBuilder receives device status
 * changes: it clears the row for None, Single and Twin, ignores other unlisted types and, for the
 * 151-family types, builds a display name. It then passes the reported version and the file-read
 * required version to OpenIcon, which picks the status text.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.UserFunction;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
namespace AudioEngine
{
	[SuppressMessage("Style", "IDE0046:Convert to conditional expression")]
	internal class PluginList
	{
		private static readonly SeverityTraceSource Severity = new SeverityTraceSource("External151Card");

		private readonly ProjectSite project;
		/// <summary>
		/// Backing field for CurrentVersion; only OpenIcon sets it.
		/// </summary>
		private uint _current;
		/// <summary>
		/// Physical port index
		/// </summary>
		private readonly int _port;

		public uint CurrentVersion
		{
			get => _current;

			private set => _current = value;
		}

		public int BlacklightPortIndex => _port;

		/// <summary>
		/// _port must be assigned first because ProjectSite and DatabaseList read
		/// BlacklightPortIndex in their base constructor arguments; the DatabaseList is not kept in
		/// a field.
		/// </summary>
		public PluginList(int portIndex)
		{
			this._port = portIndex;

			project = new ProjectSite(this);
			new DatabaseList(this);

			GenerateToolbar();
		}

		/// <summary>
		/// A required value of 0 is what ReadRequiredVersion returns when the version file is
		/// absent or unreadable. Example: current 5, required 5 gives "Up to date"; current 4,
		/// required 5 gives "Update required".
		/// </summary>
		public void OpenIcon(string display, uint current, uint required)
		{
			CurrentVersion = current;
            if (required == 0)
			{
				project.RegisterConnection(display, CurrentVersion, required, "Error: Missing update file", false);
			}
            else if (CurrentVersion == required)
			{
				project.RegisterConnection(display, CurrentVersion, required, "Up to date", true);
			}
			else
			{
				project.RegisterConnection(display, CurrentVersion, required, "Update required (refer to install notes)", true);
			}
        }

		/// <summary>
		/// Sends the empty version entry through ProjectSite; CurrentVersion itself keeps its last
		/// value.
		/// </summary>
		internal void GenerateToolbar()
		{
			project.OpenBitmap();
		}

		public void InsertBuilder(BlacklightDeviceStatus status)
		{
			var deviceType = status.DeviceType;
            // A status without a device type changes nothing.
            if (deviceType != null)
            {
				switch(deviceType.Value)
				{
                    // Placing default first is legal in C#; device types not listed below return
                    // without touching the display.
                    default:
                        return;
						
                	case BlacklightDeviceType.None:
						GenerateToolbar();
						break;
                    case BlacklightDeviceType.Single:
                        Severity.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                        GenerateToolbar();
						break;
                    case BlacklightDeviceType.Twin:
                        Severity.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                        GenerateToolbar();
						break;
                    case BlacklightDeviceType.External151Card:
					case BlacklightDeviceType.External151BrightnessRensavia:
					case BlacklightDeviceType.External151BrilliancePlus:
					case BlacklightDeviceType.External151X:
                    case BlacklightDeviceType.BLII:
                    case BlacklightDeviceType.XLight:

                        // Example: LowerVer 0x8005 gives 5.
                        uint required = status.LowerVer - 0x8000;
                        var sb = new System.Text.StringBuilder();
                        GenerateProject(deviceType, sb);
                        // The name is the type prefix, ending in a space, followed by this port's
                        // regular string.
                        sb.Append(AssignerRegularity.Processor.ToRegular(BlacklightPortIndex));
                        // The reported device value goes in as the current version and the value
                        // read from file goes in as the required one.
                        OpenIcon(sb.ToString(), required, TextFileToken.RequiredVersion);
                        break;
				}
            }
		}

		[SuppressMessage("Style", "IDE0011:Add braces")]
        private static void GenerateProject(BlacklightDeviceType? deviceType, System.Text.StringBuilder sb)
		{
			// A null would fall into the default branch of the switch below.
			PriroraAssert.Assert(deviceType != null);
			switch (deviceType)
			{
				case BlacklightDeviceType.BLII:			sb.Append("BLII Bridge 151 Card ");					break;
				case BlacklightDeviceType.XLight:			sb.Append("X-Light Bridge 151 Card ");				break;
				// Every other type, including the External151 variants, gets this default prefix.
				default:								sb.Append("ZenleLin 151 Card ");					break;
			}
		}
	}
}
