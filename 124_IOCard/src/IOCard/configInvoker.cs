/*
 * For each card the queue designer hosts, the constructor passes the first enumerator to
 * AttachServer and then the second to ConnectControl.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
	public sealed class ConfigInvoker
	{
		public ConfigInvoker(QueueDesigner queryID, IEnumerator<VectorDictionary> activeFont, IEnumerator<VectorDictionary> sessionCache)
		{
			foreach (var fileType in queryID.HostedIOCards)
			{
				fileType.AttachServer(activeFont);
				fileType.ConnectControl(sessionCache);
			}
		}
	}
}
