/*
 * Describes one plugin placement (regularity and regular, track name and uuid, slot, DAW track
 * index, primary flag and hidden multi-mono legs) as a serializable value compared property by
 * property. Values are set by the constructors and read-only to outside code afterwards, while
 * DataContract and protobuf fill the private setters and the backing list field. Equals and
 * GetHashCode agree, so equal instances always produce equal hashes.
 */
using PRIRORA.UtilsLib;
using System;
using System.Linq;
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.Enums.DawControl;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	[DataContract]
	[ProtoContract]
	public class PluginInformation
	{
		/// <summary>
		/// Serialized under tag 6 through this field, since HiddenMultiMonoLegs has no
		/// serialization attributes; outside code sees the list only read-only.
		/// </summary>
		[DataMember]
		[ProtoMember(6)]
		List<int> m_hiddenMultiMonoLegs;

		/// <summary>
		/// Shared by every instance built without legs, so it must never be modified through
		/// m_hiddenMultiMonoLegs.
		/// </summary>
		private static readonly List<int> s_emptyIntList = new List<int>();

		public PluginInformation(
			AssignerRegularity pluginRegularity,
			int pluginRegular,
			string trackName,
			string hostTrackUuid,
			int pluginSlot,
			int dawTrackIndex,
			List<int> hiddenMultiMonoLegs = null,
			bool isTrackPrimary = false)
		{
			PluginRegularity = pluginRegularity;
			PluginRegular = pluginRegular;
			TrackName = trackName;
			HostTrackUuid = hostTrackUuid;
			PluginSlot = pluginSlot;
			DawTrackIndex = dawTrackIndex;
			IsTrackPrimary = isTrackPrimary;
			// A passed list is stored by reference, not copied, so later changes by the caller
			// show up here; null falls back to the shared empty list.
			m_hiddenMultiMonoLegs = hiddenMultiMonoLegs ?? s_emptyIntList;
		}

		/// <summary>
		/// Leaves HostTrackUuid null, DawTrackIndex 0 and IsTrackPrimary false, so DisplayIndex
		/// falls back to PluginSlot.
		/// </summary>
		public PluginInformation(
			RegularAndRegularity pluginRegularAndRegularity,
			string trackName,
			int pluginSlot)
		{
			PluginRegularity = pluginRegularAndRegularity.Regularity;
			PluginRegular = pluginRegularAndRegularity.Regular;
			TrackName = trackName;
			PluginSlot = pluginSlot;
			m_hiddenMultiMonoLegs = s_emptyIntList;
		}


		public PluginInformation()
		{
			m_hiddenMultiMonoLegs = new List<int>();
		}

		[DataMember]
		[ProtoMember(1)]
		public AssignerRegularity PluginRegularity { get; private set; }

		[DataMember]
		[ProtoMember(2)]
		public int PluginRegular { get; private set; }

		[DataMember]
		[ProtoMember(3)]
		public string TrackName { get; private set; }

		[DataMember]
		[ProtoMember(4)]
		public int PluginSlot { get; private set; }

		[DataMember]
		[ProtoMember(5)]
		public int DawTrackIndex { get; private set; }

		/// <summary>
		/// A positive DAW track index wins, otherwise the slot is used: DawTrackIndex 5 with
		/// PluginSlot 3 gives 5, while DawTrackIndex 0 gives 3.
		/// </summary>
		public int DisplayIndex => DawTrackIndex > 0 ? DawTrackIndex : PluginSlot;

		public IReadOnlyList<int> HiddenMultiMonoLegs => m_hiddenMultiMonoLegs;

		[DataMember]
		[ProtoMember(7)]
		public bool IsTrackPrimary { get;  private set; }

		[DataMember]
		[ProtoMember(8)]
		public string HostTrackUuid { get; private set; }

		public bool Equals(PluginInformation other)
		{
			if (other == null)
			{
				return false;
			}

			// The exact runtime type must match, so a subclass instance never equals a base
			// instance even with identical values.
			if (other.GetType() != GetType())
			{
				return false;
			}

			// Strings compare by value, with null equal only to null; the leg lists must hold the
			// same numbers in the same order.
			return PluginRegularity.Equals(other.PluginRegularity) &&
				   PluginRegular.Equals(other.PluginRegular) &&
				   Equals(TrackName, other.TrackName) &&
				   Equals(HostTrackUuid, other.HostTrackUuid) &&
				   PluginSlot.Equals(other.PluginSlot) &&
				   DawTrackIndex.Equals(other.DawTrackIndex) &&
				   IsTrackPrimary.Equals(other.IsTrackPrimary) &&
				   HiddenMultiMonoLegs.SequenceEqual(other.HiddenMultiMonoLegs);
		}

		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;

			return Equals(obj as PluginInformation);
		}

		public override int GetHashCode()
		{
			int trackNameHash = TrackName == null ? 0 : TrackName.GetHashCode();
			int trackUuidHash = HostTrackUuid?.Length > 0 ? HostTrackUuid.GetHashCode() : 0;

			// The four numbers are folded by shifts and then XORed with the string hashes, where a
			// null or empty uuid adds 0; IsTrackPrimary is not hashed, so instances differing only
			// in that flag collide.
			int hash = ((int) PluginRegularity << 20 +
						   PluginRegular << 10 +
						   PluginSlot +
						   DawTrackIndex) ^
					   trackNameHash ^
					   trackUuidHash;

			if (HiddenMultiMonoLegs?.Count > 0)
			{
				// The sum ignores order, so leg lists differing only in order hash alike;
				// Enumerable.Sum on ints is checked, so legs totalling more than int.MaxValue make
				// this throw OverflowException.
				return hash + HiddenMultiMonoLegs.Select(l => l).Sum();
			}

			return hash;
		}

		public override string ToString()
		{
			// DawTrackIndex is not printed, and the parentheses stay empty when there are no
			// hidden legs.
			return $"[{PluginRegularity} {PluginRegular} '{TrackName}' slot={PluginSlot} trackUuid='{HostTrackUuid}' isTrackPrimary={IsTrackPrimary} ({GetMmRegularsDiagStr()})]";
		}

		private string GetMmRegularsDiagStr()
		{
			string diagStr = "";
			if (HiddenMultiMonoLegs.Count > 0)
			{
				diagStr = HiddenMultiMonoLegs.AsString(false, false);
			}

			return diagStr;
		}
	}
}
