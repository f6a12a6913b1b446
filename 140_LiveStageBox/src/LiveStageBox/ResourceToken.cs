namespace LiveStageBox
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Utils;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.IODevice;

    /// <summary>
    /// Creates stage box driver instances given an obfuscated device number.
    /// </summary>
    [Export(typeof(IconLayout))]
    public class ResourceToken : IconLayout
    {
        /// <summary>
        /// Mapping from stage box MEF channel type to actual stage box channel type.
        /// </summary>
        private static readonly Dictionary<Type, Func<PaneTable, ushort, AssistantCollection>>
        driverFactories = new Dictionary<Type, Func<PaneTable, ushort, AssistantCollection>>
                                                             {
                                                                                    {
                                                                                        typeof(BookmarkEventArgs), 
                                                                                        CreateBookmarkEventArgs
                                                                                        },
                                                                                    {
                                                                                        typeof(TemplateContext), 
                                                                                        CreateTemplateContext
                                                                                        },
                                                                                    {
                                                                                        typeof(ActivityStream), 
                                                                                        CreateActivityStream
                                                                                        },
                                                                                    {
                                                                                        typeof(ToolboxCollection), 
                                                                                        CreateToolboxCollection
                                                                                        }
                                                                                };

        /// <summary>
        /// A MEF dictionary of classification and type to
        /// create with <see cref="IconLayout.CreateDeviceDriver"/>.
        /// </summary>
        private static readonly Dictionary<Classification, Type> 
        supportedClassifications = driverFactories.Keys.ToDictionary(GetClassification, GetType);

        /// <summary>
        /// Gets a <see cref="Dictionary{TKey,TValue}"/> of 
        /// <see cref="PRIRORA.NetworkTypes.IODevice.Classification">device classification</see>s 
        /// and their corresponding <see cref="System.Type"/>s.
        /// </summary>
        Dictionary<Classification, Type> IconLayout.SupportedClassifications
        {
            // Built once from the factory table keys, so adding a driver type there also adds its
            // classification here.
            get { return supportedClassifications; }
        }

        /// <summary>
        /// Creates concrete instances of <see cref="AssistantCollection"/> types.
        /// </summary>
        /// <param name="driverType">The concrete type to create.</param>
        /// <param name="chain">I/O Net host representing the first stage box device in the host device chain.</param>
        /// <param name="index">The zero-based index of the stage box in the containing chain.</param>
        /// <returns>An instance of the specified <see cref="Type"/>.</returns>
        TeltanexToken IconLayout.CreateDeviceDriver(Type driverType, PaneTable chain, int index)
        {
            AssistantCollection.reasonLength.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose, 
                0, 
                "Factory.CreateDeviceDriver \"{0}\" on {1}.", 
                driverType, 
                chain.Id);

            // An unknown type throws, while a known type whose constructor fails returns null
            // instead.
            if (!ResourceToken.driverFactories.ContainsKey(driverType))
            {
                // Wrong driver type.
                throw new NotSupportedException("Stage box driver factory does not support " + driverType);
            }

            AssistantCollection driver;
            try
            {
                // The int index is cast to ushort without a range check, so values outside 0 to
                // 65535 wrap.
                driver = ResourceToken.driverFactories[driverType].Invoke(chain, (ushort)index);
            }
            catch (Exception ex)
            {
                // Faulted constructor.
                AssistantCollection.reasonLength.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "Factory.CreateDeviceDriver \"{0}\" on {1} failed: {2}",
                    driverType,
                    chain.Id,
                    ex);
                driver = null;
            }

            // Pass it back.
            return driver;
        }

        /// <summary>
        /// Returns information about this object instance.
        /// </summary>
        /// <returns>Description as a string.</returns>
        public override string ToString()
        {
            // Any name is identified to the host by the "ToString" value
            return "StageBox driver factory";
        }

        private static AssistantCollection CreateBookmarkEventArgs(PaneTable chain, ushort index)
        {
            return new BookmarkEventArgs(chain, index);
        }

        private static AssistantCollection CreateTemplateContext(PaneTable chain, ushort index)
        {
            return new TemplateContext(chain, index);
        }

        private static AssistantCollection CreateActivityStream(PaneTable chain, ushort index)
        {
            return new ActivityStream(chain, index);
        }

        private static AssistantCollection CreateToolboxCollection(PaneTable chain, ushort index)
        {
            return new ToolboxCollection(chain, index);
        }

        private static Classification GetClassification(Type driverType)
        {
            // Each driver type must carry a DeviceClassification attribute; two types with the
            // same classification would make the static dictionary fail when this class is first
            // used.
            return ActionListPaneSite.LoadMenuItem<DeviceClassificationAttribute>(driverType, false).Classification; 
        }

        private static Type GetType(Type driverType)
        {
            return driverType;
        }
    }
}
