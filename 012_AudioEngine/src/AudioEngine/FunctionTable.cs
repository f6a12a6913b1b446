/*
 * FunctionTable holds five doubles behind properties A to E. InsertPane, which the constructor
 * runs, resets them.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Data;
using PRIRORA.IODevice.Memory;
using NetworkTypes;
using OpenHardwareMonitor.Hardware;
using OpenHardwareMonitor.Hardware.Cpu;
using Sound;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
	class FunctionTable
	{
		double urlList, cancelInitialized, parentVersion, childUrl, userDataID;

		public FunctionTable() { InsertPane(); }

		public double A { get { return urlList; } set { urlList = value; } }
		public double B { get { return cancelInitialized; } set { cancelInitialized = value; } }
		public double C { get { return parentVersion; } set { parentVersion = value; } }
		public double D { get { return childUrl; } set { childUrl = value; } }
		public double E { get { return userDataID; } set { userDataID = value; } }

		public void InsertPane()
		{
			A = 0.0;
			B = 0.0;
			C = 0.0;
			D = 0.0;
			// E is the only value reset to 1.0 instead of zero, so calling InsertPane later
			// restores the state of a new instance.
			E = 1.0;
		}
	}
}
