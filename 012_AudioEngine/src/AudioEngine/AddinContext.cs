/*
 * Holds the two firmware device scopes for one Blacklight port, one per card index, and passes
 * device status changes and resets on to both of them in array order.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;

namespace AudioEngine
{
    internal class AddinContext
    {
		private int blacklightPortIndex;

		internal DeviceScope[] parentLock;

		public AddinContext( int portIndex )
		{

			BlacklightPortIndex = portIndex;
			// Card 1 is built before card 2, so every broadcast reaches card 1 first.
			parentLock = new[]
				{ new DeviceScope( BlacklightPortIndex, ControlInfo.activeSession ), new DeviceScope( BlacklightPortIndex, ControlInfo.parentLock ) };
		}

		public int BlacklightPortIndex
		{
			get { return blacklightPortIndex; }
			private set { blacklightPortIndex = value; }
		}

		public void ChangeMemory( BlacklightDeviceStatus deviceStatus )
		{
			foreach ( var device in parentLock )
			{
				device.IncreaseSolution( deviceStatus );
			}
		}

		internal void RebuildPath()
		{
			foreach ( var device in parentLock )
			{
				device.UncheckAssembly();
			}
		}
		
		internal enum ControlInfo
		{      // specific card indexes that can't use existing card enums
			activeSession = 1,  // card 1
			parentLock = 2  // card 2
		}
	}
} 
