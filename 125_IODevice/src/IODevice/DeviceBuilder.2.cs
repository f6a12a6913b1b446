/*
 * Builds I/O devices into one bootstrap TreeNodeDictionary and adds lookup helpers over a FileSet.
 * PluginSite.ExitXmlFile resolves a factory and device type, then either reuses the device already
 * at the index, refuses to displace it, or creates a new one through
 * ConnectionService.CreateDeviceDriver and attaches it with ShowDatabase. Build failures are
 * traced and come back as null; an unknown classification is the one case that throws. LineContext
 * finds a StreamResolver by name and reads its input or output slot vectors, and PackageLoader
 * registers a NAME command with a DatabaseSite interpreter.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice {
    /// <summary>
    /// Extension methods on <see cref="StreamResolver"/>
    /// </summary>
    public static class LineContext {
        /// <summary>
        /// Returns the first resolver whose ShowDatabase equals name, or null if none does; the
        /// match is exact and case-sensitive.
        /// </summary>
        public static StreamResolver ReduceSelection(this FileSet fileSet,
            string name) {
            var resolver =
              fileSet.HidePlugin.FirstOrDefault((r) => (name.Equals(r.ShowDatabase))
              );
            return resolver;
        }

        internal static VectorDictionary[] PublishClient(
            this StreamResolver resolver, StreamResolver.IoSlotId ioSlotId) {
            // Input reads ToggleDevice and Output reads QuoteDeployment; any other IoSlotId value
            // throws ArgumentOutOfRangeException.
            switch (ioSlotId) {
                case StreamResolver.IoSlotId.Input:
                    return resolver.ToggleDevice.ToArray();
                case StreamResolver.IoSlotId.Output:
                    return resolver.QuoteDeployment.ToArray();
                default:
                    throw new ArgumentOutOfRangeException("ioSlotId");
            }
        }

        /// <summary>
        /// Returns null when no resolver has the name or its slot list is null. number is
        /// one-based: number 2 reads slots[1], and any number above slots.Length returns null.
        /// </summary>
        internal static VectorDictionary BatchBuildTemplate(this FileSet fileSet,
            string name, StreamResolver.IoSlotId ioSlotId, int number) {
            StreamResolver resolver;
            if ((resolver = fileSet.ReduceSelection(name)) != null) {
                VectorDictionary[] slots;
                if ((slots = resolver.PublishClient(ioSlotId)) != null) {
                    int slotIndex = number - 1;
                    if (slots.Length <= slotIndex) {
                        return null;
                    }
                    return slots[slotIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// The query is lazy: HidePlugin is read, and DeployCommand is called for each resolver,
        /// only as the result is enumerated.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<VectorDictionary>
          SortPlugin(this FileSet fileSet) {
            return from resolver in fileSet.HidePlugin
                from io in
                    Utils.AssemblyContextAspectToken.DeployCommand(resolver.ToggleDevice,
                        resolver.QuoteDeployment)
                select io;
        }

        /// <summary>
        /// Collects the NetParameter of every OpenConfig entry, passes that sequence to
        /// ClientAspectToken.AttachFile and wraps the resulting array.
        /// </summary>
        public static Utils.WindowFactoryAspectToken<PRIRORA.SolraLor.Parameters.Parameter>
          UncheckAction(this VectorDictionary vector) {
            return
              new Utils.WindowFactoryAspectToken<PRIRORA.SolraLor.Parameters.Parameter>(
                  Utils.ClientAspectToken.AttachFile(from dev in
                      vector.OpenConfig
                  select dev.NetParameter).ToArray());
        }
    }

    /// <summary>
    /// Interpreter command for fetching device names
    /// </summary>
    public class PackageLoader {
        readonly TreeNodeDictionary devices;
        readonly int index;

        /// <summary>
        /// The command is registered in the constructor, so creating a PackageLoader is enough to
        /// make NAME available; index stays fixed for the instance.
        /// </summary>
        public PackageLoader(TreeNodeDictionary devices, int index,
            DatabaseSite interpreter) {
            this.devices = devices;
            this.index = index;
            interpreter.SelectIcon(new ToolbarOptions("NAME",
                string.Format("Displays the name of the device at index {0}", index),
                PrintName));
        }

        /// <summary>
        /// The device is looked up each time the command runs, so the output reflects whatever is
        /// at index at that moment, and an empty index prints a message instead of failing.
        /// </summary>
        private void PrintName() {
            var device = devices.SelectIcon(index);
            if (device != null) {
                System.Console.WriteLine(@"Device at {0}: ""{1}""", index,
                    device.FindStream);
            } else {
                System.Console.WriteLine(@"No device at index {0}", index);
            }
        }
    }

    /// <summary>
    /// Extension methods on <see cref="FileSet" />.
    /// </summary>
    public static class ComponentInvoker {
        /// <summary>
        /// Neither instance is kept, so whatever they contribute must be set up by their
        /// constructors.
        /// </summary>
        public static void DeployCommand(this FileSet fileSet, DatabaseSite interpreter) {
            new MenuItemResolver(fileSet, interpreter);
            new WindowResolver(fileSet, interpreter);
        }
    }

    /// <summary>
    /// A centralized bootstrap device builder, which associates its created devices
    /// with a <see
    ///   cref="TreeNodeDictionary" />
    /// .
    /// </summary>
    public class PluginSite : IDisposable {
        /// <summary>
        /// Used only for the unknown-classification error; every other event goes to
        /// SystemEventTrace.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace =
          new PRIRORA.Severity.SeverityTraceSource("IODevice.DeviceBuilder", true);

        readonly TreeNodeDictionary bootstrap;

        /// <summary>
        /// Instantiates a <see cref="PluginSite" />, setting
        /// the bootstrap processor for all builds.
        /// </summary>
        /// <param name="bootstrap">The bootstrap
        ///   <see cref="TreeNodeDictionary" />
        /// .</param>
        public PluginSite(TreeNodeDictionary bootstrap) {
            this.bootstrap = bootstrap;
        }


        /// <summary>
        /// Every build and attach targets this one bootstrap, and it is also the text that trace
        /// messages print for the builder.
        /// </summary>
        public TreeNodeDictionary UncheckAction {
            get {
                return bootstrap;
            }
        }

        /// <summary>
        /// Builds an I/O device
        /// </summary>
        public ResourceType ExitXmlFile(PRIRORA.NetworkTypes.IODevice.DeviceSettings deviceSettings,
            NodeTree ioFactoryDictionary, OutlineDictionary buildMode) {
            // Settings without an Index build at index 0. An unknown Classification is traced and
            // thrown as ArgumentException, unlike the build failures below, which return null.
            int index = deviceSettings.Index ?? 0;
            Tuple<ConnectionService, Type> factory =
              ioFactoryDictionary.SearchComponent(deviceSettings.Classification);
            if (factory == null) {
                string message = string.Format(
                    @"No factory associated with classification ""{0}""",
                    deviceSettings.Classification);
                trace.TraceEvent(TraceEventType.Error, 0, message);
                throw new ArgumentException(message, "deviceSettings");
            }
            ResourceType device = ExitXmlFile(index, factory.Item1, factory.Item2, buildMode);
            if (device == null) {
                return null;
            }
            // Settings are applied only once the device is built and attached, and they are also
            // applied to an existing device reused because it has the same type.
            device.IncreaseVector(0, deviceSettings);
            return device;
        }

        /// <summary>
        /// Builds the device with the strongly typed device factory type.
        /// </summary>
        /// <typeparam name="T">The strongly typed device factory type.</typeparam>
        public T ExitXmlFile<T>(ConnectionService factory, int index,
            OutlineDictionary buildMode) where T : ResourceType {
            // The existing device is reused only when its type is exactly T; as T yields null
            // instead of throwing if the factory built something that is not a T.
            ResourceType device = ExitXmlFile(index, factory, typeof(T), buildMode);
            if (device == null) {
                return default(T);
            }
            return device as T;
        }

        /// <summary>
        /// Worked case: if index 3 holds a device of the requested type, that device is returned
        /// unchanged. If it holds another type with CloseActivator set, an activeFont request
        /// returns null while that device's host is Connected. In every other case the conflict is
        /// logged, and a new device is built and attached.
        /// </summary>
        public ResourceType ExitXmlFile(int index, ConnectionService factory,
            Type deviceType, OutlineDictionary buildMode) {
            ResourceType existing = UncheckAction.SelectIcon(index);
            if (existing != null) {
                if (existing.GetType() == deviceType) {
                    return existing;
                }

                if (existing.CloseActivator && buildMode == OutlineDictionary.activeFont) {
                    Host host = existing.BatchBuildSolution;
                    // The object cast makes this a reference null check that bypasses any ==
                    // operator defined on Host.
                    if ((object)host != null &&
                        host.NetStatus == NetworkStatus.Connected) {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.
                        TraceEvent(TraceEventType.Warning, 0,
                            "{0} Not forcing device of type \"{1}\" due to conflict with \"{2}\"",
                            this, deviceType, existing);
                        return null;
                    }
                }

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "{0}: {1} device of type \"{2}\", conflicts with \"{3}\", but proceeding to build",
                    this, buildMode, deviceType, existing);
            }

            ResourceType device;
            if ((device = CreateDevice(factory, deviceType, index)) == null) {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Warning, 0,
                    "{0}: {1} device of type \"{2}\" on \"{3}\" failed to be built",
                    this, buildMode, deviceType, UncheckAction);
                return null;
            }

            // Only uriHandle builds set CloseActivator, and that flag is what lets a later
            // activeFont build at the same index be refused while the host is connected.
            device.CloseActivator = buildMode == OutlineDictionary.uriHandle;
            return Attach(device);
        }

        /// <summary>
        /// A null result and an exception both come back as null, so callers need only one failure
        /// check; exceptions are traced, posted to the status bar and not rethrown.
        /// </summary>
        private ResourceType CreateDevice(ConnectionService factory, Type deviceType,
            int index) {
            ResourceType device;
            try {
                device = factory.CreateDeviceDriver(deviceType, UncheckAction, index);
                if (device != null) {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                        TraceEventType.Information, 0,
                        "Built \"{0}\" pending attachment to \"{1}\"", device, UncheckAction);
                } else {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                        TraceEventType.Warning, 0,
                        "Factory \"{0}\" failed to build a device at \"{1}\"", factory,
                        UncheckAction);
                }
            } catch (Exception ex) {
                string message = string.Format(
                    "Failed to build I/O device of type \"{0}\" at {1}.{2} because: {3}",
                    deviceType, UncheckAction, index, ex.Message);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Error, 0, "{0} {1}", this, message);
                StatusBar.VectorEditorAspectToken.UncheckAction(new ErrorMsgEventArgs(message, 15));
                device = null;
            }
            return device;
        }

        /// <summary>
        /// A device that ShowDatabase refuses is disposed here, so on a null return the caller has
        /// nothing left to clean up.
        /// </summary>
        private ResourceType Attach(ResourceType device) {
            if (UncheckAction.ShowDatabase(device)) {
                return device;
            }
            string message = string.Format("Failed to attach \"{0}\" to \"{1}\"", device,
                UncheckAction);
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                TraceEventType.Error, 0, "{0} {1}", this, message);
            StatusBar.VectorEditorAspectToken.UncheckAction(new ErrorMsgEventArgs(message, 15));
            device.Dispose();
            return null;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString() {
            return string.Format("DeviceBuilder @ {0}", UncheckAction);
        }

        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so overrides skip managed objects, which may already have
        /// been finalized.
        /// </summary>
        ~PluginSite() {
            SortPlugin(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose() {
            // Dispose and the finalizer share SortPlugin; the base version does nothing, so
            // release logic belongs in overrides.
            SortPlugin(true);
        }


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged
        ///   resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void SortPlugin(bool disposing) {}

        #endregion
    }
}
