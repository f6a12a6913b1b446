using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	/// <summary>
	/// Methods to traverse assigner tree structure to find displays
	/// </summary>
	internal class RegistrySiteMethodTree
	{
		/// <summary>
		/// Displays are searched under two fixed slots on the local network host; this is the
		/// first, and IsSlotSubHost must stay in step with both.
		/// </summary>
		public static readonly Address FirstSlotAddress = new Address(NetManager.Instance.LocalId, (ushort)3);

		/// <summary>
		/// Only the IO at this zero-based index within a slot is treated as carrying displays.
		/// </summary>
		public const int DisplayIoIndex = 1;

		public static readonly Address SecondSlotAddress = new Address(NetManager.Instance.LocalId, (ushort)4);

		/// <summary>
		/// Check an output of the patch.
		/// </summary>
		/// <param name="output">Address of the output.</param>
		/// <returns>Error message for the output; always null.</returns>
		public static string CheckOutput(Address output)
		{
			return null;
		}

		/// <summary>
		/// Obtain list of displays attached to assigner tree.
		/// </summary>
		/// <returns>A sequence of displays connected to the assigner tree.</returns>
		public static IEnumerable<Domain> GetDisplays()
		{
			// From each slot, only the first destination sub domain is kept; slots without one are
			// dropped.
			IEnumerable<Domain> displayIos = NetManager.Instance.Domains.GetSubDomains(FirstSlotAddress, 0, 0).Concat(NetManager.Instance.Domains.GetSubDomains(SecondSlotAddress, 0, 0)).Select(slot => ((Slot)slot).SubDomains.FirstOrDefault(domain => domain.Address.IsDestination)).WhereNotNull();
			// Domains under the display IO are the displays themselves, so a slot contributes none
			// unless its IO index equals DisplayIoIndex.
			return displayIos.Where(io => ((Io)io).Address.IoIndexZeroBased.Equals((ushort)DisplayIoIndex)).SelectMany(io => ((Io)io)?.SubDomains).WhereNotNull();
		}

		/// <summary>
		/// Determine if the sub host is one of the slots searched for displays
		/// </summary>
		/// <param name="subHost">Sub host to check</param>
		/// <returns>Whether it is one of the searched slots</returns>
		public static bool IsSlotSubHost(SubHostID subHost)
		{
			// Compares only the sub host part of the two slot addresses, so any address on the
			// same sub host matches.
			if (subHost.Equals((SubHostID)FirstSlotAddress.SubHost))
			{
				return true;
			}
			if (subHost.Equals((SubHostID)SecondSlotAddress.SubHost))
			{
				return true;
			}
			return false;
		}
	}
}
