/*
 * Builds a tree of the machine's USB host controllers, hubs and ports by sending device I/O
 * control requests, and separately polls one HidDevice to raise connect and disconnect events.
 * GetHidTopology lists host controllers, EnumerateHostController reads each one's root hub name,
 * and EnumerateHub and EnumerateHubPorts recurse through hubs, adding one child per port. Each
 * port child is either a nested hub or a leaf holding the attached device's driver key name. Every
 * request goes through SendIoctl; SerializeMessage turns request structs into bytes, and replies
 * are read by pinning the buffer and marshaling it back to a struct. HidTopologyNode keeps parent
 * links, which GetNodePathIndexes follows to turn a node into a list of child indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace HidLibrary
{
    /// <summary>
    /// Polls one HidDevice's IsConnected state and raises parentName when it becomes connected and
    /// lastSyncObject when it becomes disconnected, rescheduling itself every 500 ms while the
    /// device's MonitorDeviceEvents is true.
    /// </summary>
    internal class RegistryEventArgs
    {
        public delegate void ComponentDictionary();
        public delegate void EditorToken();

        /// <summary>
        /// Backing delegate for parentName; PollDeviceState reads it directly rather than going
        /// through the event.
        /// </summary>
        private ComponentDictionary connectedHandlers;

        public event ComponentDictionary parentName
        {
            add
            {
                // Lock-free subscribe: the combined delegate is installed only if the field still
                // holds the value it was built from; if another thread changed it meanwhile,
                // CompareExchange returns that newer value and the loop retries with it, so no
                // subscription is lost.
                ComponentDictionary c = this.connectedHandlers;
                ComponentDictionary d;
                do
                {
                    d = c;
                    ComponentDictionary e = (ComponentDictionary) Delegate.Combine(d, value);
                    c = Interlocked.CompareExchange(ref this.connectedHandlers, e, d);
                } while (c != d);
                
            }
            remove
            {
                // Same retry loop as add; removing the only handler leaves the field null, which
                // PollDeviceState treats as having no subscribers.
                ComponentDictionary c = this.connectedHandlers;
                ComponentDictionary d;
                do
                {
                    d = c;
                    ComponentDictionary e = (ComponentDictionary) Delegate.Remove(d, value);
                    c = Interlocked.CompareExchange(ref this.connectedHandlers, e, d);
                } while (c != d);
                
            }
        }
        /// <summary>
        /// Backing delegate for lastSyncObject, updated with the same compare-and-swap loops as
        /// connectedHandlers.
        /// </summary>
        private EditorToken disconnectedHandlers;

        public event EditorToken lastSyncObject
        {
            add
            {
                EditorToken c = this.disconnectedHandlers;
                EditorToken d;
                do
                {
                    d = c;
                    EditorToken e = (EditorToken) Delegate.Combine(d, value);
                    c = Interlocked.CompareExchange(ref this.disconnectedHandlers, e, d);
                } while (c != d);
                
            }
            remove
            {
                EditorToken c = this.disconnectedHandlers;
                EditorToken d;
                do
                {
                    d = c;
                    EditorToken e = (EditorToken) Delegate.Remove(d, value);
                    c = Interlocked.CompareExchange(ref this.disconnectedHandlers, e, d);
                } while (c != d);
                
            }
        }
        private readonly HidDevice device;

        /// <summary>
        /// Starts false, so a first poll that finds the device connected raises the connected
        /// event, while a device absent at the start raises nothing.
        /// </summary>
        private bool wasConnected;

        public RegistryEventArgs(HidDevice device)
        {
            this.device = device;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("HidDeviceEventMonitor", true);

        /// <summary>
        /// Runs one PollDeviceState asynchronously through the delegate's BeginInvoke; each poll
        /// calls this again, so a chain of single polls runs, and calling it a second time starts a
        /// second, independent chain.
        /// </summary>
        public void DetachMethod()
        {
            Action c = new Action(PollDeviceState);
            c.BeginInvoke(new AsyncCallback(EndPoll), c);
        }

        private void PollDeviceState()
        {
            try
            {
                try
                {
                    PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("HidDeviceEventMonitor");
                    bool isConnected = this.device.IsConnected;
                    if (isConnected != this.wasConnected)
                    {
                        // Copying both delegates to locals means a handler removed on another
                        // thread between the null check and the call cannot turn the invocation
                        // into a null dereference.
                        ComponentDictionary connected = this.connectedHandlers;
                        EditorToken disconnected = this.disconnectedHandlers;
                        if (isConnected && connected != null)
                            connected.Invoke();
                        else if (!isConnected && disconnected != null)
                            disconnected.Invoke();
                        // Updated only after the handlers return, so an exception thrown by a
                        // handler leaves the old state and the same change is reported again on
                        // the next poll.
                        this.wasConnected = isConnected;
                    }
                    // The delay comes before the MonitorDeviceEvents check, so clearing that flag
                    // stops the chain within about one 500 ms interval.
                    Thread.Sleep(500);
                    if (this.device.MonitorDeviceEvents)
                        this.DetachMethod();
                }
                catch (Exception exception)
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DeviceEventMonitor: Got exception: {0}", exception);
                    // Without this flag the exception is only traced, and the next poll is
                    // still scheduled.
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                    // After a traced exception the same delay and rescheduling apply, so a failing
                    // poll keeps retrying every 500 ms.
                    Thread.Sleep(500);
                    if (this.device.MonitorDeviceEvents)
                        this.DetachMethod();
                }
            }
            finally
            {
                // Runs on every exit, including the rethrow, so the debug name set at the start
                // never outlives the poll.
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }
        /// <summary>
        /// Completes the asynchronous call started in DetachMethod; an exception rethrown by
        /// PollDeviceState is raised again here, on the callback thread.
        /// </summary>
        private static void EndPoll(IAsyncResult result)
        {
            ((Action)result.AsyncState).EndInvoke(result);
        }
    }

    /// <summary>
    /// Static helpers that walk USB controllers and hubs into HidTopologyNode trees and print each
    /// device's index path to the console.
    /// </summary>
    public class HidTopology
    {
        /// <summary>
        /// Marshals as a 4-byte length followed by an inline buffer of 256 UTF-16 characters, 4 +
        /// 512 = 516 bytes, which is also the reply buffer size requested by the key and hub name
        /// queries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct UsbDriverKeyName
        { 
            internal uint ActualLength;
 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxNameLength)] 
            internal string Name;
        }

        private const int MaxNameLength = 256;

        /// <summary>
        /// Passed as the desired access when HidDevice.OrderLine is given a controller or hub path.
        /// </summary>
        private const uint GenericWrite = 0x40000000;

        public HidTopology() {}

        static readonly Guid UsbDeviceInterface = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        static readonly Guid UsbHubInterface = new Guid("F18A0E88-C30C-11D0-8815-00A0C906BED8");

        static readonly Guid UsbHostControllerInterface = new Guid("3ABF6F2D-71C4-462a-8A92-1E6861E6AF27");

        /// <summary>
        /// Sent to a host controller handle; the reply fills UsbDriverKeyName.
        /// </summary>
        static readonly uint IoctlGetHcdDriverKeyName = CtlCode(34u, 265u, 0u, 0u);

        static readonly uint IoctlGetRootHubName = CtlCode(34u, 258u, 0u, 0u);
        
        static readonly uint IoctlGetNodeInformation = CtlCode(34u, 258u, 0u, 0u);
        
        /// <summary>
        /// Sent to a hub handle together with a request carrying the port index, as are the next
        /// two codes.
        /// </summary>
        static readonly uint IoctlGetNodeConnectionName = CtlCode(34u, 261u, 0u, 0u);
        
        static readonly uint IoctlGetNodeConnectionDriverKeyName = CtlCode(34u, 264u, 0u, 0u);
        
        static readonly uint IoctlGetNodeConnectionInformationEx = CtlCode(34u, 274u, 0u, 0u);

        private static uint CtlCode(uint deviceType, uint function, uint method, uint access)
        {
            // Packs the fields into one control code; for example CtlCode(34, 265, 0, 0) = 34 <<
            // 16 | 265 << 2 = 2228224 + 1060 = 2229284 (0x220424).
            return deviceType << 16 | access << 14 | function << 2 | method;
        }

        /// <summary>
        /// Depth-first walk that prints, on one line each, the index path of every node whose Item
        /// starts with "{"; the indexes are written back to back with no separator.
        /// </summary>
        private static void PrintDeviceNodePaths(HidTopologyNode node)
        {
            foreach (HidTopologyNode hidTopologyNode in node.childNodes)
            {
                // Empty items, used for ports with no device and for hub nodes, never match, so
                // only device leaves with such key names are printed.
                if (hidTopologyNode.Item.StartsWith("{"))
                {
                    List<int> list = HidTopology.GetNodePathIndexes(hidTopologyNode);
                    foreach (int num in list)
                        Console.Write(num);
                    Console.WriteLine();
                }
                HidTopology.PrintDeviceNodePaths(hidTopologyNode);
            }
        }

        public static HidTopologyNode GetHidTopology()
        {
            // One tree child is added per host controller instance, in enumeration order.
            HidDevices.DeviceInfo[] array = HidDevices.Enumerate(UsbHostControllerInterface).ToArray<HidDevices.DeviceInfo>();
            HidTopologyNode hidTopologyNode = new HidTopologyNode(null, "Root node");
            foreach (HidDevices.DeviceInfo hostDevice in array)
            {
                // An exception here is rethrown by EnumerateHostController, so one failing
                // controller makes the whole call fail.
                HidTopologyNode node = HidTopology.EnumerateHostController(hostDevice);
                hidTopologyNode.AddNode(node);
            }
            HidTopology.PrintDeviceNodePaths(hidTopologyNode);
            return hidTopologyNode;
        }

        /// <summary>
        /// Walks parent links from the node upward, recording at each level the node's position in
        /// its parent's childNodes.
        /// </summary>
        public static List<int> GetNodePathIndexes(HidTopologyNode node)
        {
            List<int> list = new List<int>();
            for (HidTopologyNode hidTopologyNode = node; hidTopologyNode != null; hidTopologyNode = hidTopologyNode.parentNode)
            {
                HidTopologyNode parentNode = hidTopologyNode.parentNode;
                int item = parentNode != null ? parentNode.childNodes.IndexOf(hidTopologyNode) : hidTopologyNode.childNodes.IndexOf(hidTopologyNode);
                list.Add(item);
            }
            // Entries are gathered leaf first, so reversing gives top-down order; since
            // EnumerateHubPorts adds one child per port, an entry of 2 under a hub means port 3.
            list.Reverse();
            return list;
        }

        /// <summary>
        /// Runs the control request with a fresh output buffer of outputSize bytes; input may be
        /// null, in which case its length is sent as zero.
        /// </summary>
        private static byte[] SendIoctl(IntPtr deviceHandle, uint ioControlCode, byte[] input, uint outputSize)
        {
            uint bytesReturned = 0U;
            uint length = input == null ? 0U : (uint) input.Length;
            byte[] array = new byte[(int) outputSize];
            bool flag = RegistryEditor.SearchOutline(deviceHandle, ioControlCode, input, length, array, outputSize, ref bytesReturned, IntPtr.Zero);
            // A failed request is only written to the console, and the buffer is still returned,
            // so callers parse it as all zeros, giving empty names and zero counts.
            if (!flag)
            {
                int lastWin32Error = Marshal.GetLastWin32Error();
                Console.WriteLine("Error: {0} request failed {1}", ioControlCode, lastWin32Error);
            }
            return array;
        }

        private static byte[] SendIoctl(IntPtr deviceHandle, uint ioControlCode, uint outputSize)
        {
            return HidTopology.SendIoctl(deviceHandle, ioControlCode, null, outputSize);
        }

        /// <summary>
        /// Pins the reply so Marshal.PtrToStructure can read it from a fixed address, then unpins
        /// it straight after, before the string is returned.
        /// </summary>
        private static string GetHcdDriverKeyName(IntPtr hostHandle)
        {
            byte[] byteArray = HidTopology.SendIoctl(hostHandle, HidTopology.IoctlGetHcdDriverKeyName, (uint) Marshal.SizeOf(typeof (HidTopology.UsbDriverKeyName)));
            GCHandle gcHandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            HidTopology.UsbDriverKeyName driverKeyName = (HidTopology.UsbDriverKeyName) Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof (HidTopology.UsbDriverKeyName));
            gcHandle.Free();
            return driverKeyName.Name;
        }

        /// <summary>
        /// Returns a "host Controller" node with the root hub's tree as its only child, or an
        /// empty-item node when the controller's driver key name comes back empty.
        /// </summary>
        public static HidTopologyNode EnumerateHostController(HidDevices.DeviceInfo hostDevice)
        {
            IntPtr value = IntPtr.Zero;
            HidTopologyNode result;
            try
            {
                // The handle is released in the finally block on success and failure alike.
                value = HidDevice.OrderLine(hostDevice.Path, DeviceMode.NonOverlapped, GenericWrite, ShareMode.ShareWrite);
                string text = HidTopology.GetHcdDriverKeyName(value);
                // The key name is only tested for emptiness; the hub tree is reached through the
                // root hub name instead.
                if (string.IsNullOrEmpty(text))
                {
                    result = new HidTopologyNode(null, string.Empty);
                }
                else
                {
                    string rootHubName = HidTopology.GetRootHubName(value);
                    HidTopologyNode hidTopologyNode = new HidTopologyNode(null, "host Controller");
                    // The hub node is created without a parent; AddNode sets the link.
                    HidTopologyNode node = HidTopology.EnumerateHub(rootHubName);
                    hidTopologyNode.AddNode(node);
                    result = hidTopologyNode;
                }
            }
            catch (Exception arg)
            {
                Console.WriteLine("Couldn't enumerate host {0} {1}", hostDevice.Path, arg);
                throw;
            }
            finally
            {
                HidDevice.JoinOutline(value);
            }
            return result;
        }

        /// <summary>
        /// Same pinned read as GetHcdDriverKeyName, but with the root hub name request, giving the
        /// name EnumerateHub turns into a device path.
        /// </summary>
        private static string GetRootHubName(IntPtr hostHandle)
        {
            byte[] byteArray = HidTopology.SendIoctl(hostHandle, HidTopology.IoctlGetRootHubName, (uint) Marshal.SizeOf(typeof (HidTopology.UsbDriverKeyName)));
            GCHandle gcHandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            HidTopology.UsbDriverKeyName driverKeyName = (HidTopology.UsbDriverKeyName) Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof (HidTopology.UsbDriverKeyName));
            gcHandle.Free();
            return driverKeyName.Name;
        }

        /// <summary>
        /// Puts the port index in the request's parentName field, sends it with a 200-byte reply
        /// buffer and returns the reply's nextWrapper field, the name of the hub attached at that
        /// port.
        /// </summary>
        private static string GetNodeConnectionName(IntPtr hubHandle, uint portIndex)
        {
            RegistryEditor.Page page = default(RegistryEditor.Page);
            page.parentName = portIndex;
            RegistryEditor.Page page2 = page;
            byte[] msgBuffer = HidTopology.SerializeMessage<RegistryEditor.Page>(page2);
            byte[] byteArray = HidTopology.SendIoctl(hubHandle, HidTopology.IoctlGetNodeConnectionName, msgBuffer, 200U);
            GCHandle gcHandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            RegistryEditor.Page page3 = (RegistryEditor.Page) Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof (RegistryEditor.Page));
            gcHandle.Free();
            return page3.nextWrapper;
        }

        /// <summary>
        /// Same request and reply pattern as GetNodeConnectionName, returning the driver key name
        /// stored as the item of a device leaf.
        /// </summary>
        private static string GetNodeConnectionDriverKeyName(IntPtr hubHandle, uint portIndex)
        {
            RegistryEditor.PaneAttribute paneAttribute = default(RegistryEditor.PaneAttribute);
            paneAttribute.parentName = portIndex;
            RegistryEditor.PaneAttribute paneAttribute2 = paneAttribute;
            byte[] msgBuffer = HidTopology.SerializeMessage<RegistryEditor.PaneAttribute>(paneAttribute2);
            byte[] byteArray = HidTopology.SendIoctl(hubHandle, HidTopology.IoctlGetNodeConnectionDriverKeyName, msgBuffer, 200U);
            GCHandle gcHandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            RegistryEditor.PaneAttribute paneAttribute3 = (RegistryEditor.PaneAttribute) Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof (RegistryEditor.PaneAttribute));
            gcHandle.Free();
            return paneAttribute3.nextWrapper;
        }

        private static HidTopologyNode EnumerateHub(string hubName)
        {
            // For a hub name "X" the format yields the path \\.\X.
            string hubPath = String.Format("\\\\.\\{0}", hubName);
            IntPtr hDevice = IntPtr.Zero;
            HidTopologyNode result;
            try
            {
                hDevice = HidDevice.OrderLine(hubPath, DeviceMode.NonOverlapped, GenericWrite, ShareMode.ShareWrite);
                // The port count comes from a nested field of this node information reply and
                // bounds the loop in EnumerateHubPorts.
                byte[] byteArray = SendIoctl(hDevice, IoctlGetNodeInformation, 200);
                GCHandle gcHandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
                RegistryEditor.ConfigDesigner configDesigner = (RegistryEditor.ConfigDesigner)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(RegistryEditor.ConfigDesigner));
                gcHandle.Free();
                result = EnumerateHubPorts(hDevice, configDesigner.lastSyncObject.parentName.parentName.nextWrapper);
            }
            finally
            {
                HidDevice.JoinOutline(hDevice);
            }
            return result;
        }

        /// <summary>
        /// Copies a struct's marshaled form into a byte array of Marshal.SizeOf(T) bytes via a
        /// temporary unmanaged buffer; if marshaling throws, the exception is printed and the
        /// zero-filled array is returned anyway.
        /// </summary>
        public static byte[] SerializeMessage<T>(T msg) where T : struct
        {
            int num = Marshal.SizeOf(typeof (T));
            byte[] array = new byte[num];
            try
            {
                IntPtr intPtr = Marshal.AllocHGlobal(num);
                Marshal.StructureToPtr<T>(msg, intPtr, true);
                Marshal.Copy(intPtr, array, 0, num);
                Marshal.FreeHGlobal(intPtr);
            }
            catch (Exception arg)
            {
                Console.WriteLine(arg);
            }
            return array;
        }

        /// <summary>
        /// Queries ports 1 through portCount, appending exactly one child per port in port order; a
        /// count of zero returns a node with no children.
        /// </summary>
        private static HidTopologyNode EnumerateHubPorts(IntPtr hubHandle, byte portCount)
        {
            HidTopologyNode node = new HidTopologyNode(null, string.Empty);
            RegistryEditor.XmlFileSettings xmlFileSettings = default(RegistryEditor.XmlFileSettings);
            // The request struct and its array are built once and reused, with only the port index
            // changed on each pass.
            xmlFileSettings.activeQuery = new RegistryEditor.VectorScope[30];
            int num;
            for (num = 1; num <= (int) portCount; num++)
            {
                string str;
                uint portIndex = (uint) num;
                xmlFileSettings.parentName = (uint) num;
                RegistryEditor.XmlFileSettings xmlFileSettings2 = xmlFileSettings;
                byte[] msgBuffer = HidTopology.SerializeMessage<RegistryEditor.XmlFileSettings>(xmlFileSettings2);
                // The reply buffer is sized to the same struct, so the reply parses back into
                // XmlFileSettings.
                byte[] byteArray = HidTopology.SendIoctl(hubHandle, HidTopology.IoctlGetNodeConnectionInformationEx, msgBuffer, (uint) Marshal.SizeOf(typeof (RegistryEditor.XmlFileSettings)));
                GCHandle gcHandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
                RegistryEditor.XmlFileSettings xmlFileSettings3 = (RegistryEditor.XmlFileSettings) Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof (RegistryEditor.XmlFileSettings));
                gcHandle.Free();
                // When this flag is set the port leads to another hub, which is enumerated
                // recursively by its connection name.
                if (xmlFileSettings3.previousNode)
                {
                    str = string.Format("Port [{0}] Hub", num);
                    string childHubName = HidTopology.GetNodeConnectionName(hubHandle, portIndex);
                    HidTopologyNode node2 = HidTopology.EnumerateHub(childHubName);
                    node.AddNode(node2);
                }
                else
                {
                    // A zero timerEnabled gives an empty leaf with no further request; otherwise
                    // the leaf holds the attached device's driver key name.
                    string item = (int) xmlFileSettings3.timerEnabled == 0 ? string.Empty : HidTopology.GetNodeConnectionDriverKeyName(hubHandle, portIndex);
                    node.AddChild(item);
                    if ((int) xmlFileSettings3.timerEnabled == 0)
                        str = string.Format("Port [{0}] no device", num);
                    else
                        str = string.Format("Port [{0}] some device", num);
                }
                // One status line is printed per port, e.g. "Port [2] no device".
                Console.WriteLine(str);
            }
            return node;
        }
    }

    /// <summary>
    /// Tree node with a string item, an ordered child list and a back link to its parent.
    /// </summary>
    public class HidTopologyNode
    {
        /// <summary>
        /// Set by the constructor, then overwritten by AddNode when the node is attached, so a node
        /// built with a null parent still gets its link.
        /// </summary>
        public HidTopologyNode parentNode;
        private string item;
        /// <summary>
        /// Child order is significant: GetNodePathIndexes uses positions in this list as path
        /// entries.
        /// </summary>
        public readonly List<HidTopologyNode> childNodes = new List<HidTopologyNode>();
        public HidTopologyNode(HidTopologyNode parent, string item)
        {
            this.Item = item;
            this.parentNode = parent;
        }

        public string Item
        {
            get { return item; }
            set { item = value; }
        }

        /// <summary>
        /// Adds a new leaf whose parent is this node.
        /// </summary>
        public void AddChild(string item)
        {
            HidTopologyNode node = new HidTopologyNode(this, item);
            childNodes.Add(node);
        }
        public void AddNode(HidTopologyNode childNode)
        {
            // A node added to a second parent is not removed from the first; its link then points
            // only to the latest parent.
            childNode.parentNode = this;
            childNodes.Add(childNode);
        }

        /// <summary>
        /// Returns the item, which can be empty or null for port and hub nodes.
        /// </summary>
        public override string ToString()
        {
            return Item;
        }
    }

}
