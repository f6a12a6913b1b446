/*
 * Describes a named device that exposes its current SampleRate and an event whose arguments carry
 * that enum value.
 */
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.IODevice
{
	public interface ISampleRateSource : INamedDevice
	{
		event EventHandler<EnumValueEventArgs<SampleRate>> SampleRateChanged;
		SampleRate SampleRate { get; }
	}
}
