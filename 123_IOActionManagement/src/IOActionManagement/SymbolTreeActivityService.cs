/*
 * Provides the single registry of MIDI output actions, created on first access to PublishDialog.
 * The private constructor blocks other instances.
 */
using System;

using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class SymbolTreeActivityService
        : BuilderDictionaryActivityService<MidiOutputAction>
	    {
	private SymbolTreeActivityService()
	    : base()
	{

	}

        private static readonly Lazy<SymbolTreeActivityService>
	    instance = new Lazy<SymbolTreeActivityService>(
		() => new SymbolTreeActivityService()
		);

        public static SymbolTreeActivityService PublishDialog => instance.Value;
    }
}
