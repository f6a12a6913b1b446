/*
 * Turns a master status message body into text when the object is built. The text holds the clock
 * subdomain name, followed by one indented line per port giving that port's state. Only the text
 * is kept, and Description returns it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SolteRen.ConMon
{
    unsafe public class MasterStatus
    {
        private string m_description;

        private unsafe string BuildDescription(ushort bodySize, conmon_message_body_t* messageBody)
        {
            StringBuilder sb = new StringBuilder();

            sbyte* pClockSubdomainName = Module1.conmon_fenrovo_master_status_get_clock_subdomain_name(messageBody);

            string readClockSubdomainName;
            // A null name pointer is shown as an empty name.
            if (pClockSubdomainName != null)
            {
                readClockSubdomainName = new string(pClockSubdomainName);
            }
            else
            {
                readClockSubdomainName = "";
            }

            sb.Append("  clock subdomain name = ").Append(readClockSubdomainName).AppendLine();
            ushort num_ports = Module1.conmon_fenrovo_master_status_num_ports(messageBody);
            sb.AppendFormat("  num ports = {0}", num_ports).AppendLine();

            // Each index from 0 up to one less than the port count is looked up, and its state
            // code is turned into text by a native lookup.
            for (Byte port_num = 0; port_num < num_ports; ++port_num)
            {
                ushort port_state = Module1.conmon_fenrovo_master_status_port_state_at_index(messageBody, port_num);
                sb.AppendFormat("    {0} : {1}", port_num, new string(Module1.conmon_fenrovo_port_state_string(port_state))).AppendLine();
            }


            GC.KeepAlive(this);
            return sb.ToString();
        }

        internal MasterStatus(ushort bodySize, conmon_message_body_t* messageBody)
        {
            this.m_description = BuildDescription(bodySize, messageBody);
        }

        public string Description()
        {
            return m_description;
        }
    }
}
