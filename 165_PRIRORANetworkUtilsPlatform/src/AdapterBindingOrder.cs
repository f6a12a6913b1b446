/*
 * Reads the TCP/IP binding order from the registry and launches an external tool to change one
 * adapter's place in it. GetAdaptersBindingInfo turns each entry of the Tcpip Linkage "Bind" value
 * into an Info holding its zero-based position. MoveAdapterBindingToBottom blocks until the tool
 * exits. Both methods log and swallow every exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PRIRORA.Severity;

namespace PRIRORA.NetworkUtils.Platform
{
    public class AdapterBindingOrder
    {
        public class Info
        {
            public int BindingOrder { get; set; }
            public string GuidStr { get; set; }
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(AdapterBindingOrder), SourceLevels.Error);

        public static List<Info> GetAdaptersBindingInfo()
        {
            var adaptersBinding = new List<Info>();
            try
            {
                // Get TCP/IP binding order
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\Tcpip\Linkage"))
                {
                    if (key != null)
                    {
                        var bindings = key.GetValue("Bind") as string[];
                        int index = 0;
                        if (bindings != null)
                        {
                            // Select runs lazily inside AddRange in array order, so index++ yields
                            // 0, 1, 2 and so on; for example, \Device\{ABC} at position 0 becomes
                            // GuidStr "{ABC}" with BindingOrder 0.
                            adaptersBinding.AddRange(bindings.Select(str => new Info {BindingOrder = index++, GuidStr = str.Replace(@"\Device\", string.Empty)}));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetAdaptersBindingInfo threw {0}", e);
            }

            // The list is empty when the key or the value is missing, or when reading it threw.
            return adaptersBinding;
        }

        public static void MoveAdapterBindingToBottom(string adapterName)
        {
            try
            {
                var procInfo = new ProcessStartInfo();
                // The tool path is resolved relative to the running executable's folder, under
                // Utils\Tools.
                procInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\Utils" + @"\Tools\nvspbind.exe"; 
                // Quotes are stripped and null becomes empty, so the adapter name always stays a
                // single quoted argument.
                procInfo.Arguments = "/-- \"" + (adapterName ?? string.Empty).Replace("\"", string.Empty) + "\" ms_tcpip";
                procInfo.UseShellExecute = true;
                procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                procInfo.RedirectStandardOutput = false;
                procInfo.RedirectStandardError = false;

                var process = new Process {StartInfo = procInfo};
                process.Start();

                // Polls once a second with no timeout, so the calling thread blocks for as long as
                // the tool runs.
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
    }
}
