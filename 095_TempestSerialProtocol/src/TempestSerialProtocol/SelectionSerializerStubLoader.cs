/*
 * Port pairing a device with a connection, copied from the device's LoadWindow at construction and
 * replaceable through JoinAspect without touching the device.
 */
using PRIRORA.SerialFramework;
using System;

namespace TempestSerialProtocol
{
	public class SelectionSerializerStubLoader
	{
        private OutlineLoaderStubLoader device;
        private ToolbarScopeStubLoader connection;

        public SelectionSerializerStubLoader(OutlineLoaderStubLoader device)
		{
			this.device = device;
			this.Connection = DetachBookmark.LoadWindow;
        }

		public ToolbarScopeStubLoader Connection 
		{
			get 
			{
				return connection;
			}
			private set 
			{
				connection = value;
			}
		}

		public OutlineLoaderStubLoader DetachBookmark 
		{
			get
			{
				return this.device;
			}
		}

		public void JoinAspect(ToolbarScopeStubLoader connection)
		{
			this.Connection = connection;
		}

		/// <summary>
		/// Any exception, including one from a null connection, is caught and written to the
		/// console, so calling this twice does not throw.
		/// </summary>
		public void UnregisterEditor()
		{
			try 
			{
				Connection.RebuildImage ();
			}
			catch(Exception)
			{
				Console.WriteLine ("Disconnect can't close connection");
			}
			Connection = null;
		}

		public override string ToString()
		{
			return DetachBookmark.ToString ();
		}
    }
}
