/*
 * Holds the single, lazily created registry of MIDI input actions, reachable only through
 * PublishDialog because the constructor is private.
 */
using System;

using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class OutlineActivityService
	: FunctionProviderActivityService<MidiInputAction>
    {
	private OutlineActivityService()
	    : base()
	{

	}

	private static readonly Lazy<OutlineActivityService>
	    instance = new Lazy<OutlineActivityService>(
		() => new OutlineActivityService()
		);

	public static OutlineActivityService PublishDialog => instance.Value;
    }
}
