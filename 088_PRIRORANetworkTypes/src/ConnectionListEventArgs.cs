/*
 * Event arguments holding a list of endpoint connections that ToString prints with one entry per
 * line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PRIRORA.NetworkTypes
{
    public class ConnectionListEventArgs : EventArgs
    {
        public ConnectionListEventArgs(List<EndpointConnectionData> connectionlist)
        {
            this.ConnectionList = connectionlist;
        }

        public List<EndpointConnectionData> ConnectionList { get; private set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each entry is followed by "\n\r", newline before carriage return; a null entry
            // throws when its ToString is called.
            this.ConnectionList.ForEach(c => sb.AppendFormat(CultureInfo.InvariantCulture, "{0}\n\r", c.ToString()));
            return sb.ToString();
        }
    }
}
