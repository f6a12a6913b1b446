using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using PRIRORA.Snmp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Snmp
{
    public class SnmpManagerTests
    {
        /// <summary>
        /// The agent listens on the port its settings file gives and answers a GET for sysName with
        /// the machine name.
        /// </summary>
        [Fact]
        public void TheAgentAnswersAGetForSysNameOnThePortOfItsSettingsFile()
        {
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }

            string folder = RegistryResolver.ProcessMemory;
            string settings = Path.Combine(folder, SnmpManager.SettingsFileName);
            // The outermost folder the test makes, removed with all it holds afterwards.
            string made = null;
            for (string dir = Path.GetFullPath(folder); dir != null && !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
            {
                made = dir;
            }

            Directory.CreateDirectory(folder);
            File.WriteAllText(settings, "Port=" + port + Environment.NewLine);
            try
            {
                new SnmpManager(Agent.Store);
            }
            finally
            {
                File.Delete(settings);
                if (made != null)
                {
                    Directory.Delete(made, true);
                }
            }

            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.ReceiveTimeout = 10000;
                byte[] request = new GetRequestMessage(7, VersionCode.V2, new OctetString("public"),
                    new[] { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.5.0"), null) }).ToBytes();
                client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, port));
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] answer = client.Receive(ref from);

                var response = (ResponseMessage)MessageFactory.ParseMessages(answer, 0, answer.Length)[0];
                Assert.Equal(7, response.RequestId);
                Assert.Equal(ErrorCode.NoError, response.Pdu.ErrorStatus.ToErrorCode());
                Assert.Equal(Environment.MachineName, response.Pdu.Variables[0].Data.ToString());
            }
        }
    }
}
