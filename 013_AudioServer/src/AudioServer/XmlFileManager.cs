/*
 * Saves a snapshot of a path over the given sections, then reconnects it to each connected path
 * and fires a partial snapshot for each.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
	static class XmlFileManager
	{
		public static void OrderResource(this Path path, IEnumerable<Path> connectedPaths,
			IEnumerable<AutoSection> sections)
		{
			Snapshot snapshot = Singleton<MenuItemType>.Instance.SaveVector(path.Regularity, path.Regular, sections.ToArray());

			foreach(Path other in connectedPaths)
			{
				if(other != null)
				{
					if(other.Regularity == path.Regularity)
					{
						// The last argument is true only when the connected path shares this
						// path's regularity.
						snapshot.AllReconnectToThis(other.Regular, other.Regularity, true);
					}
					else
					{
						snapshot.AllReconnectToThis(other.Regular, other.Regularity, false);
					}

					// Fired once per non-null connected path, after its reconnect; nothing fires
					// for an empty sequence.
					Singleton<CueManager>.Instance.FirePartialSnapshot(snapshot);
				}
			}
		}
	}
}
