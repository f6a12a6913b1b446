/*
 * Maps a fixed set of PluginSerializer values to SampleRate values through a static lookup table.
 * An extension method looks up a value and reports whether it has a mapping.
 */
namespace AudioEngine
{
	using System;
	using System.Collections.Generic;

	using PRIRORA.NetworkTypes;

	internal static class BuilderEditor
	{
		/// <summary>
		/// Holds ten entries, one per listed value. Any PluginSerializer value not listed here has
		/// no sample rate.
		/// </summary>
		private static readonly Dictionary<PluginSerializer, SampleRate> sampleRates = new Dictionary<PluginSerializer, SampleRate>
			{
				{ PluginSerializer.urlList, SampleRate.R96 },
				{ PluginSerializer.keywordsCount, SampleRate.R88 },
				{ PluginSerializer.childUrl, SampleRate.R64 },
				{ PluginSerializer.categoryEnabled, SampleRate.R48 },
				{ PluginSerializer.containerCollection, SampleRate.R44 },
				{ PluginSerializer.queryCache, SampleRate.R32 },
				{ PluginSerializer.categoryID, SampleRate.R24 },
				{ PluginSerializer.userDataID, SampleRate.R22 },
				{ PluginSerializer.parentVersion, SampleRate.R16 },
				{ PluginSerializer.cancelInitialized, SampleRate.R11 },
			};

		/// <summary>
		/// When the value has no entry, this returns false and leaves sampleRate at its default, as
		/// TryGetValue does.
		/// </summary>
		public static Boolean TestStream(this PluginSerializer samplerate, out SampleRate sampleRate)
		{
			return BuilderEditor.sampleRates.TryGetValue(samplerate, out sampleRate);
		}
	}
}
