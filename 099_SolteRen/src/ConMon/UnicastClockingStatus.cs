/*
 * Turns a unicast clocking status body into a text description once, at construction, and keeps
 * only that string. BuildDescription reads the port count, then for each port index reads its
 * device count, maximum devices and port state, writing one line per port. Description() returns
 * the stored text.
 */
using System;
using System.Text;

namespace SolteRen.ConMon
{

    /// <summary>
    /// Unicast Clocking Status ConMon message.
    /// </summary>
    public class UnicastClockingStatus
    {
        string m_description;

        unsafe string BuildDescription(ushort bodySize, conmon_message_body_t* messageBody)
        {
            conmon_fenrovo_unicast_port_status* portStatus;
            ushort portState;
            object[] args;
            var builder = new StringBuilder();
            byte _num;
            ushort numPorts = Module1.conmon_fenrovo_unicast_clocking_status_num_ports(messageBody);
            // Output starts with the count line, e.g. "  num ports = 2", followed by one entry per
            // port.
            builder.AppendFormat("  num ports = {0}", numPorts)
                .AppendLine();
            // _num is the byte counter printed as the port index; num copies it for the loop
            // condition.
            _num = 0;
            // With zero ports only the count line is produced.
            if (0 < numPorts)
            {
                ushort num;
                num = 0;
                do
                {
                    portStatus = Module1.conmon_fenrovo_unicast_clocking_status_port_at_index(messageBody, num);
                    // A null port entry still gets a "???" line, so the indices in the text stay
                    // in sequence.
                    if (portStatus != null)
                    {
                        ushort maxDevices;
                        ushort numDevices = Module1.conmon_fenrovo_unicast_port_status_num_devices(portStatus, messageBody);
                        maxDevices = Module1.conmon_fenrovo_unicast_port_status_max_devices(portStatus, messageBody);
                        portState = Module1.conmon_fenrovo_unicast_port_status_get_port_state(portStatus, messageBody);
                        args = new object[4];
                        args[0] = _num;
                        args[1] = numDevices;
                        args[2] = maxDevices;
                        args[3] = new string(Module1.conmon_fenrovo_port_state_string(portState));

                        // Each port line ends with an explicit "\n" and then AppendLine, so
                        // entries are separated by an empty line; a port with 3 of 8 devices
                        // prints "    0 : devices = 3/8 state = " followed by the native state
                        // text.
                        builder.AppendFormat("    {0} : devices = {1}/{2} state = {3}\n", args)
                            .AppendLine();
                    }
                    else
                    {
                        builder.AppendFormat("    {0} : ???", _num)
                            .AppendLine();
                    }
                    ++_num;
                    num = _num;
                } while (num < numPorts);
            }

            GC.KeepAlive(this);
            return builder.ToString();
        }

	    internal unsafe UnicastClockingStatus(ushort bodySize, conmon_message_body_t* messageBody)
	    {
		    m_description = BuildDescription(bodySize, messageBody);

	    }

	    public string Description()
	    {
		    return m_description;
	    }
    }
}
