using ProtoBuf;
using PRIRORA.NetworkTypes.Enums.DawControl;
using System.Collections.Generic;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	/// <summary>
	/// Helpers that reduce plugin details to regularity and regular.
	/// </summary>
	public static class PluginInformationEx
	{
		/// <summary>
		/// Gets a value event args object with the basic details of the plugin info. Useful when we
		/// need to do bulk operations using Regularity/Regular.
		/// </summary>
		public static RegularityRegularValueEventArgs GetValueEventArgs(this PluginInformation info)
		{
			return new RegularityRegularValueEventArgs(info.PluginRegularity, info.PluginRegular);
		}

		/// <summary>
		/// Convert a list of plugin information to a list of value event args.
		/// </summary>
		public static List<RegularityRegularValueEventArgs> GetValueEventArgsList(this List<PluginInformation> infos)
		{
			// infos must not be null. Order is kept.
			return infos.ConvertAll(i => i.GetValueEventArgs());
		}

		/// <summary>
		/// Combines the TrackName and DisplayIndex properties into a single pair in the format [trackName displayIndex]
		/// </summary>
		/// <returns>Combined string</returns>
		public static string GetNameAndPosStr(this PluginInformation info)
		{
			// Example: track "Kick" with display index 3 gives "[Kick 3]".
			return $"[{info.TrackName} {info.DisplayIndex}]";
		}
	}
}
