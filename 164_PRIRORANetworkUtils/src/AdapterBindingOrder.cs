/*
 * Reads the order in which the OS binds TCP/IP to network adapters from the registry, and moves a
 * named adapter to the bottom of that order by running an external tool from a Utils\Tools folder
 * beside the running executable. GetAdaptersBindingInfo returns one entry per element of the
 * Linkage key's Bind value, numbered by position. MoveAdapterBindingToBottom blocks until the tool
 * exits, so a caller can read the order again afterwards to see the change. Both methods log
 * exceptions and never throw them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PRIRORA.Severity;

namespace PRIRORA.NetworkUtils
{
    public class AdapterBindingOrder
    {
        /// <summary>
        /// Trace.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AdapterBindingOrder", SourceLevels.Error);

        /// <summary>
        /// Retrieves the binding order info from the registry.
        /// </summary>
        /// <returns></returns>
        public static List<Info> GetAdaptersBindingInfo()
        {
            // Created before the try so that the method still returns a list, empty, when the key,
            // the value or the registry read fails.
            var list = new List<Info>();
            try
            {
                using (RegistryKey bindingKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\Tcpip\Linkage"))
                {
                    if (bindingKey != null)
                    {
                        // The as-cast gives null when the value is absent or is not a
                        // multi-string, and that case is handled by the null check below.
                        string[] bindOrderStrs = bindingKey.GetValue("Bind") as string[];

                        int index = 0;
                        if (bindOrderStrs != null)
                        {
                            // The index++ in the lambda numbers entries by position as AddRange
                            // enumerates the sequence once, so the first entry gets 0 and the
                            // second gets 1; an entry "\Device\{X}" is stored as "{X}".
                            list.AddRange(bindOrderStrs.Select(str => new Info
                            {
                                BindingOrder = index++,
                                GuidStr = str.Replace(@"\Device\", string.Empty)
                            }));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetAdaptersBindingInfo threw {0}", e);
            }

            return list;
        }

        /// <summary>
        /// Moves the bindings of the given adapter in the OS tcp/ip binding list to the bottom.
        /// </summary>
        public static void MoveAdapterBindingToBottom(string adapterName)
        {
            try
            {
                // The name is placed inside double quotes in the argument string, so any quotes in
                // it are removed; a null name becomes an empty one.
                string safeAdapterName = (adapterName ?? string.Empty).Replace("\"", string.Empty);
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\Utils\\Tools\\nvspbind.exe",
                        Arguments = "/-- \"" + safeAdapterName + "\" ms_tcpip",
                        UseShellExecute = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        RedirectStandardOutput = false,
                        RedirectStandardError = false
                    }
                };
                process.Start();
                // Polls once per second until the tool exits, so the call blocks for at least as
                // long as the tool runs.
                while (!process.HasExited)
                {
                    Thread.Sleep(1000);
                }
                process.Close();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "MoveAdapterBindingToBottom threw {0}", e);
            }
        }

        /// <summary>
        /// One element of the Bind list; entries are compared with adapter configs by GuidStr.
        /// </summary>
        public class Info
        {
            /// <summary>
            /// Current adapter binding order. 0 is highest binding
            /// </summary>
            public int BindingOrder { get; set; }

            /// <summary>
            /// The GUID specifying the adapter.
            /// </summary>
            public string GuidStr { get; set; }
        }
    }
}
