/*
 * Turns an interface statistics message body into text when the object is built. BuildDescription
 * walks every interface and, within each, every port. For each port it asks the native library for
 * a statistics record and formats the record's fields on one line labelled interface.port. Only
 * the resulting string is kept, and Description returns it.
 */
using System.Security.Cryptography.X509Certificates;

namespace SolteRen.ConMon
{
    unsafe public partial class IfStatsStatus
    {
        private string m_description;

        internal IfStatsStatus(ushort bodySize, conmon_message_body_t* messageBody)
        {
            this.m_description = BuildDescription(bodySize, messageBody);
        }

        /// <summary>
        /// One line per port of each interface: its type, link speed, errors and utilisation.
        /// </summary>
        private string BuildDescription(ushort bodySize, conmon_message_body_t* messageBody)
        {
            var builder = new System.Text.StringBuilder();
            ushort numInterfaces = Module1.conmon_fenrovo_ifstats_status_num_interfaces(messageBody);
            builder.AppendFormat("  num interfaces = {0}", numInterfaces).AppendLine();
            for (ushort interfaceIndex = 0; interfaceIndex < numInterfaces; ++interfaceIndex)
            {
                ushort numPorts = Module1.conmon_fenrovo_ifstats_status_num_interface_ports(messageBody, interfaceIndex);
                for (ushort portIndex = 0; portIndex < numPorts; ++portIndex)
                {
                    conmon_fenrovo_ifstats* stats = Module1.conmon_fenrovo_ifstats_status_interface_port_at_index(messageBody, interfaceIndex, portIndex);
                    // A port whose record comes back null is shown as "i.p : ???", and the walk
                    // moves on, so one missing record does not stop the remaining ports.
                    if (stats == null)
                    {
                        builder.AppendFormat("    {0}.{1} : ???", interfaceIndex, portIndex).AppendLine();
                        continue;
                    }

                    // Port 1 of interface 0 gives a line starting "    0.1 : type = ". The flags
                    // print as four hex digits and every other value as a plain number. Each
                    // getter takes both the record and the body.
                    builder.AppendFormat("    {0}.{1} : type = {2}/{3} flags = 0x{4:X4} speed = {5} rx errors = {6} tx errors = {7} rx util = {8} tx util = {9}",
                        interfaceIndex, portIndex,
                        Module1.conmon_fenrovo_ifstats_get_port_type(stats, messageBody),
                        Module1.conmon_fenrovo_ifstats_get_port_type_index(stats, messageBody),
                        Module1.conmon_fenrovo_ifstats_get_flags(stats, messageBody),
                        Module1.conmon_fenrovo_ifstats_get_link_speed(stats, messageBody),
                        Module1.conmon_fenrovo_ifstats_get_rx_errors(stats, messageBody),
                        Module1.conmon_fenrovo_ifstats_get_tx_errors(stats, messageBody),
                        Module1.conmon_fenrovo_ifstats_get_rx_util(stats, messageBody),
                        Module1.conmon_fenrovo_ifstats_get_tx_util(stats, messageBody)).AppendLine();
                }
            }

            // Keeps this instance reachable until the text has been built.
            System.GC.KeepAlive(this);
            return builder.ToString();
        }

        public string Description()
        {
            return m_description;
        }
    }
}
