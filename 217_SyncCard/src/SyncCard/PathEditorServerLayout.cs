/*
 * Event arguments that keep the caller's byte array itself, not a copy, so later changes to it
 * show through LoadPage.
 */
using System;

namespace SyncCard
{
	public class PathEditorServerLayout : EventArgs
	{
		private readonly byte[] data;

		public PathEditorServerLayout(byte[] data)
		{
			this.data = data;
		}

		public byte[] LoadPage
		{
			get { return data; }
		}
	}
}
