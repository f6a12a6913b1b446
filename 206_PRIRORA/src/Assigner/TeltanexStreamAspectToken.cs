/*
 * Holds, on the service side, the proxy controls created for one subscriber, and the
 * SelectionDesigner used to report on it. SaveStub either reuses the control registered under a
 * function's HashU64 or creates one whose handle is its list position plus queryID. ShowDevice
 * turns such a handle back into a list index. Both containers are guarded by syncRoot, and the
 * server reference can be replaced later through ExitXmlFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using SelectionDesigner = global::AssignerService.SelectionDesigner;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using NetworkIdentifiers = PRIRORA.NetworkTypes;


namespace PRIRORA.Assigner
{
    class TeltanexStreamAspectToken
    {
        /// <summary>
        /// Handle offset: the first control gets handle 101, the second 102, and so on.
        /// </summary>
        public const int queryID = 101;

        public TeltanexStreamAspectToken(SelectionDesigner server)
        {
            this.server = server;
        }

        public SelectionDesigner UncheckAction
        {
            get { return server; }
        }

        /// <summary>
        /// At startup, this gets called to "repair" assignments we got before because we were disconnected.
        /// </summary>
        /// <param name="server">Server to use from now on</param>
        internal void ExitXmlFile(SelectionDesigner server)
        {
            // Replaces the server reference; controls already registered are kept.
            this.server = server;
        }

        public void SearchComponent(int? regular)
        {
            lock(syncRoot)
            {
                Console.WriteLine("Showing proxy controls with regular \"{0}\"", regular);
                Console.WriteLine();

                foreach(DatabaseDictionaryAspectToken proxyControl in controls)
                {
                    // A null filter lists every control with its SearchDevice output. A value
                    // lists only controls whose Id.Regular matches it, through Show instead.
                    if(!regular.HasValue)
                    {
                        Console.WriteLine("{0}", proxyControl);
                        Console.WriteLine("{0}", proxyControl.SearchDevice());
                    }
                    else if(proxyControl.Id.Regular == regular.Value)
                    {
                        proxyControl.Show("  ");
                        Console.WriteLine();
                    }
                }
            }
        }

        public void UncheckRegistry()
        {
            lock(syncRoot)
            {
                Console.WriteLine("Listing bad proxy controls with NULL or failed TX display data:");

                foreach(DatabaseDictionaryAspectToken proxyControl in controls)
                {
                    // Only controls for which DisableStore returns true are printed.
                    if(proxyControl.DisableStore())
                    {
                        Console.WriteLine("{0}", proxyControl);
                        Console.WriteLine("{0}", proxyControl.SearchDevice());
                    }
                }
            }
        }

        /// <summary>
        /// Given a control handle, return the control
        /// </summary>
        /// <param name="controlHandle">Client side control handle</param>
        /// <returns>Proxy control or NULL if not found</returns>
        public DatabaseDictionaryAspectToken ShowDevice(int controlHandle)
        {
            lock(syncRoot)
            {
                // Removes the offset, so handle 101 maps to controls[0] and 103 to controls[2].
                // Values below 101 or past the list end give null after an error trace.
                controlHandle -= TeltanexStreamAspectToken.queryID;
                if (controlHandle >= 0 && controlHandle < controls.Count)
                {
                    return controls[controlHandle];
                }

                trace.TraceEvent(TraceEventType.Error, 0, "Cannot find proxy control for client {0}({1}) control handle {2}", server.ReplaceToolbar, server.SaveStub, controlHandle);
                return null;
            }
        }

        /// <summary>
        /// Called when the assigner reports an existing function we need to connect to or
        /// a new function we need to create a proxy control for.
        /// </summary>
        /// <param name="functionId">Function identifier</param>
        /// <param name="clientHandle">Client side handle passed on to a new proxy control</param>
        /// <param name="controlHandle">Returned control handle</param>
        /// <returns>Return FunctionProxyControl or null</returns>
        public DatabaseDictionaryAspectToken SaveStub(NetworkIdentifiers::FunctionId functionId, int clientHandle, out int controlHandle)
        {
            DatabaseDictionaryAspectToken proxyControl;

            lock(syncRoot)
            {
                this.controlMap.TryGetValue(functionId.HashU64, out proxyControl);

                if(proxyControl != null)
                {
                    // A repeated request for the same function calls IncreaseTemplate on the
                    // existing control instead of creating a second one.
                    proxyControl.IncreaseTemplate();
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Reconnect to existing proxy control for client {0}({1}) function {2}", server.ReplaceToolbar, server.SaveStub, functionId);
                    // For a reused control, the handle returned is the control's own ListMemory
                    // value, not one recomputed from its position.
                    controlHandle = proxyControl.ListMemory;

                    return proxyControl;
                }

                // New proxy control needs to be created.
                controlHandle = this.controls.Count + TeltanexStreamAspectToken.queryID;

                // The client's handle and this object are both passed to the new control along
                // with the function id fields.
                proxyControl = new DatabaseDictionaryAspectToken(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, controlHandle, clientHandle, this);

                this.controls.Add(proxyControl);
                // List and dictionary are updated together under syncRoot, keeping handle lookup
                // and hash lookup in step.
                this.controlMap.Add(functionId.HashU64, proxyControl);
            }
            return proxyControl;
        }

        internal void ReplaceToolbar()
        {
            lock(syncRoot)
            {
                foreach(DatabaseDictionaryAspectToken proxyControl in controls)
                {
                    // Calls IncreaseTemplate on every registered control while syncRoot is held.
                    proxyControl.IncreaseTemplate();
                }
            }
        }

        public void SortVector()
        {
            Console.WriteLine("    Proxy control list length [{0}]", controls.Count);
            Console.WriteLine("    Info on AssignerServiceSubscriberInfo:");

            // The server's own diagnostics follow the heading printed above.
            server.ToggleDevice();
        }

        private SelectionDesigner server;
        private readonly List<DatabaseDictionaryAspectToken> controls = new List<DatabaseDictionaryAspectToken>();
        private readonly Dictionary<ulong, DatabaseDictionaryAspectToken> controlMap = new Dictionary<ulong, DatabaseDictionaryAspectToken>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// One static trace source is shared by every instance of the class.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo", true);
    }
}
