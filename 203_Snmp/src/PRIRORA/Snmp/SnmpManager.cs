using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// The SNMP agent of the server: serves the objects of its store, read-only (v1/v2c GET and GET
    /// NEXT), over UDP on the port of the settings file "Snmp.ini" in the config folder (a line
    /// "Port=n"; 161 without one). Each request is logged by the trace logger; a port that cannot be
    /// bound is traced and the server goes on without an agent.
    /// </summary>
    public class SnmpManager
    {
        public const string SettingsFileName = "Snmp.ini";

        public const int DefaultPort = 161;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SnmpManager");

        private readonly ObjectStore store;

        private readonly SnmpTraceLogger logger = new SnmpTraceLogger(Trace);

        private readonly UdpClient socket;

        public SnmpManager(ObjectStore store)
        {
            this.store = store;
            int port = ReadPort();
            try
            {
                socket = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            }
            catch (SocketException ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "SNMP agent cannot listen on UDP port {0}: {1}", port, ex.Message);
                return;
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "SNMP agent listening on UDP port {0}", port);
            new Thread(Listen) { IsBackground = true, Name = "SNMP agent" }.Start();
        }

        private static int ReadPort()
        {
            string path = Path.Combine(RegistryResolver.ProcessMemory, SettingsFileName);
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] parts = line.Split('=');
                    int port;
                    if (parts.Length == 2 && parts[0].Trim() == "Port" && int.TryParse(parts[1].Trim(), out port))
                    {
                        return port;
                    }
                }
            }

            return DefaultPort;
        }

        private void Listen()
        {
            var binding = new ListenerBinding((IPEndPoint)socket.Client.LocalEndPoint);
            while (true)
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] buffer;
                try
                {
                    buffer = socket.Receive(ref sender);
                }
                catch (SocketException ex)
                {
                    // e.g. a port unreachable reported for an earlier answer.
                    Trace.TraceEvent(TraceEventType.Warning, 0, "SNMP agent receive: {0}", ex.Message);
                    continue;
                }

                DateTime created = DateTime.Now;
                IList<ISnmpMessage> requests;
                try
                {
                    requests = MessageFactory.ParseMessages(buffer, 0, buffer.Length);
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "SNMP agent: request from {0} not understood: {1}", sender, ex.Message);
                    continue;
                }

                foreach (ISnmpMessage request in requests)
                {
                    ResponseMessage response = Answer(request);
                    if (response != null)
                    {
                        byte[] bytes = response.ToBytes();
                        try
                        {
                            socket.Send(bytes, bytes.Length, sender);
                        }
                        catch (SocketException ex)
                        {
                            Trace.TraceEvent(TraceEventType.Warning, 0, "SNMP agent: answer to {0} not sent: {1}", sender, ex.Message);
                        }
                    }

                    logger.Log(new Context(binding, request, response, sender, created));
                }
            }
        }

        /// <summary>
        /// The answer to a GET or GET NEXT; null (no answer) to any other PDU.
        /// </summary>
        private ResponseMessage Answer(ISnmpMessage request)
        {
            SnmpType type = request.TypeCode();
            if (type != SnmpType.GetRequestPdu && type != SnmpType.GetNextRequestPdu)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SNMP agent: {0} is not served", type);
                return null;
            }

            bool v1 = request.Version == VersionCode.V1;
            IList<Variable> asked = request.Pdu.Variables;
            var answers = new List<Variable>();
            for (int i = 0; i < asked.Count; i++)
            {
                ObjectIdentifier id = asked[i].Id;
                ScalarObject found = type == SnmpType.GetRequestPdu ? store.GetObject(id) : store.GetNextObject(id);
                ISnmpData data = null;
                ErrorCode error = ErrorCode.NoError;
                try
                {
                    if (found != null)
                    {
                        data = found.Data;
                    }
                }
                catch (AccessFailureException)
                {
                    error = v1 ? ErrorCode.NoSuchName : ErrorCode.NoAccess;
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "SNMP agent: reading {0} failed: {1}", found.Id, ex);
                    error = ErrorCode.GenError;
                }

                if (found == null && v1)
                {
                    error = ErrorCode.NoSuchName;
                }

                if (error != ErrorCode.NoError)
                {
                    return new ResponseMessage(request.Pdu.RequestId.ToInt32(), request.Version, request.Parameters.UserName,
                        error, i + 1, asked);
                }

                answers.Add(found != null
                    ? new Variable(found.Id, data)
                    : new Variable(id, type == SnmpType.GetRequestPdu ? (ISnmpData)new NoSuchObject() : new EndOfMibView()));
            }

            return new ResponseMessage(request.Pdu.RequestId.ToInt32(), request.Version, request.Parameters.UserName,
                ErrorCode.NoError, 0, answers);
        }

        private sealed class Context : ISnmpContext
        {
            public Context(ListenerBinding binding, ISnmpMessage request, ISnmpMessage response, IPEndPoint sender, DateTime created)
            {
                Binding = binding;
                Request = request;
                Response = response;
                Sender = sender;
                CreatedTime = created;
            }

            public ListenerBinding Binding { get; }

            public ISnmpMessage Request { get; }

            public ISnmpMessage Response { get; }

            public IPEndPoint Sender { get; }

            public DateTime CreatedTime { get; }
        }
    }
}
