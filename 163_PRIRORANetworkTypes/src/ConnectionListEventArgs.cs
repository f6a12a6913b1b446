/*
 * Event arguments carrying a list of endpoint connection records, stored by reference, with a text
 * form that lists them.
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
			ConnectionList = connectionlist;
		}

		public List<EndpointConnectionData> ConnectionList { get; private set; }

		public override String ToString()
		{
			var sb = new StringBuilder();

			// Each record's text is followed by a newline and then a carriage return, the last one
			// included; a null list throws NullReferenceException.
			ConnectionList.ForEach(c => sb.AppendFormat(CultureInfo.InvariantCulture, "{0}\n\r", c.ToString()));

			return sb.ToString();
		}
	}
}
