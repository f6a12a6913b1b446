namespace LiveStageBox
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.Severity;
    using PRIRORA.RouterCard;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;

    /// <summary>
    /// Implementation of <see cref="CommandConverter"/>.
    /// Used by the applet card driver factory and service 
    /// to determine a stage box from raw data in memory.
    /// </summary>
    public class ImageSet : CommandConverter
    {
        /// <summary>
        /// Dictionary of configurations and types.
        /// </summary>
        static readonly Dictionary<Configuration, Type> configurationTypes
            = new Dictionary<Configuration, Type>
                  {
                      { BookmarkEventArgs.currentUri, typeof(BookmarkEventArgs) },
                      { TemplateContext.currentUri, typeof(TemplateContext) },
                      { ActivityStream.currentUri, typeof(ActivityStream) },
                      { ToolboxCollection.currentUri, typeof(ToolboxCollection) }
                  };

        /// <summary>
        /// One factory instance per ImageSet, exposed through SearchServer.
        /// </summary>
        private readonly ResourceToken factory = new ResourceToken();

        public ImageSet() {
        }


        /// <summary>
        /// Gets the <see cref="IconLayout"/> for a stage box.
        /// </summary>
        public IconLayout SearchServer
        {
            get
            {
                return this.factory;
            }
        }

        /// <summary>
        /// See if memory holds a stage box.
        /// </summary>
        /// <param name="memory">A window and address scan path to inspect.</param>
        /// <param name="offset">Offset applied to before base reading the window.</param>
        /// <param name="driverType">Detected router card type index.</param>
        /// <returns><c>true</c> if a driver type is detected; otherwise <c>false</c>.</returns>
        bool CommandConverter.DetachMenu(uint[] memory, uint offset, ref Type driverType)
        {
            Type type;
            // driverType is left unchanged on failure because it is passed by ref; callers see
            // their own initial value.
            if (!RebuildStore(memory, out type))
            {
                // No stage box in memory.
                AssistantCollection.reasonLength
                    .TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "Factory detected no stage box in memory.");

                return false;
            }

            AssistantCollection.reasonLength
                .TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "Factory detected {0} in memory.",
                    type);

            driverType = type;
            return true;
        }

        /// <summary>
        /// Analyses a big window in memory, returning the driver type of a stage box if the
        /// given region of memory appears to be from a stage box.
        /// </summary>
        /// <param name="memoryWindow">A window into memory to inspect.</param>
        /// <param name="driverType">Detected stage box driver type.</param>
        /// <returns><c>true</c> if a driver type is detected; otherwise <c>false</c>.</returns>
        private static bool RebuildStore(uint[] memoryWindow, out Type driverType)
        {
            // Detection reads the window as rack configuration data, so the same table here and in
            // ResourceToken must list the same four driver types.
            var configuration = Detector.DetectRackConfiguration(memoryWindow, AssistantCollection.reasonLength);
            if (configuration == null)
            {
                // No configuration detected.
                AssistantCollection.reasonLength
                    .TraceEvent(
                        TraceEventType.Verbose, 
                        0, 
                        "DetectInMemory: no stage box configuration detected");

                driverType = null;
                return false;
            }

            // Lookup relies on Configuration equality, so a detected rack matches only when it
            // equals one of the four configuration keys.
            if (!configurationTypes.ContainsKey(configuration))
            {
                // Not a supported config.
                AssistantCollection.reasonLength
                    .TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);

                driverType = null;
                return false;
            }

            driverType = configurationTypes[configuration];

            // It's a [something] stage box.
            AssistantCollection.reasonLength
                .TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "DetectInMemory: detected \"{0}\"", driverType);

            return true;
        }
    }
}
