/*
 * Exposes the trace source, online flag and family that the parameter and register device
 * interfaces inherit.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
	public interface IDeviceCore
	{
		SeverityTraceSource Trace { get; }
		bool IsOnline { get; }
		Families Family { get; }
	}
}
