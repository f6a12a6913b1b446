/*
 * Event arguments that wrap only the first byte of a packet in a SolutionSiteServerLayout,
 * ignoring any later bytes.
 */
using System;

namespace SyncCard
{
	public class DiskDesignerServerLayout : EventArgs
	{
		private readonly SolutionSiteServerLayout value;

		public DiskDesignerServerLayout(byte[] data)
		{
			value = new SolutionSiteServerLayout(data[0]);
		}

		public SolutionSiteServerLayout LoadPage
		{
			get { return value; }
		}
	}
}
