/*
 * Picks the driver type for a stage box from a snapshot of device memory. Detector turns the
 * memory words into a rack configuration, and a static map from each known configuration instance
 * to its DockingPaneHelper-family type gives the answer. It also exposes a ToolboxLayout instance
 * as the ConnectionService that creates the driver. A failed detection leaves the caller's type
 * untouched and returns false.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;

namespace LiveStageBox
{
	public class FormLoader : AssemblySerializer
	{
        private readonly ToolboxLayout activeFont = new ToolboxLayout();
        public FormLoader()
		{
		}

        /// <summary>
        /// This is keyed by the static timer configurations of the four driver types. A match
        /// depends on Configuration equality between the detected configuration and these
        /// instances.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> queryID =
            new Dictionary<Configuration, Type>()
                {
                    {DockingPaneHelper.timer, typeof (DockingPaneHelper)},
                    {GroupEditor.timer, typeof (GroupEditor)},
                    {ConnectionScope.timer, typeof (ConnectionScope)},
                    {FormSet.timer, typeof (FormSet)},
                };
        public ConnectionService PublishClient
        {
            get { return activeFont; }
        }

        bool AssemblySerializer.ReduceSelection(uint[] queryID, uint activeFont, ref Type sessionCache)
        {
            Type driverType;
            if (!SortPlugin(queryID, out driverType))
            {
                DockingPaneSerializer.messageInitialized.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Factory detected no stage box in memory.");
                return false;
            }

            DockingPaneSerializer.messageInitialized.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Factory detected {0} in memory.", driverType);

            // The ref argument is written only on success. On failure the caller keeps whatever
            // type it passed in.
            sessionCache = driverType;
            return true;
        }

        private static bool SortPlugin(uint[] queryID, out Type activeFont)
        {
            activeFont = null;
            Configuration configuration =
                Detector.DetectRackConfiguration(queryID, DockingPaneSerializer.messageInitialized);
            if (configuration == null)
            {
                DockingPaneSerializer.messageInitialized.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "DetectInMemory: no stage box configuration detected");
                return false;
            }

            // The method parameter shadows the static map, so the map is reached as
            // FormLoader.queryID.
            if (!FormLoader.queryID.ContainsKey(configuration))
            {
                DockingPaneSerializer.messageInitialized.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);
                return false;
            }
            activeFont = FormLoader.queryID[configuration];

            DockingPaneSerializer.messageInitialized.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "DetectInMemory: detected \"{0}\"", activeFont);
            return true;

        }
    }

}
