/*
 * Carries crossfade filter updates as a list of item-and-settings pairs plus one update mode, with
 * CrossfadeSettings holding a start time, a duration and a switch point. The single-item
 * constructor wraps its pair in a one-element list and forwards to the list constructor.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	[ProtoContract]
	public class SetCrossfadeFilterValueEventArgs : ValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		IReadOnlyList<ItemAndSettings> m_itemAndSettingsList;

		[DataMember]
		[ProtoMember(2)]
		FilterUpdateMode m_updateMode;

		public SetCrossfadeFilterValueEventArgs(FilterUpdateItem updateItem, CrossfadeSettings settings, FilterUpdateMode updateMode)
		: this(new List<ItemAndSettings> { new ItemAndSettings(updateItem, settings) }, updateMode)
		{	
		}

		public SetCrossfadeFilterValueEventArgs(List<ItemAndSettings> itemAndSettingsList, FilterUpdateMode updateMode)
		{
			// The caller's list is stored by reference, so later changes to it show up in this
			// event.
			m_itemAndSettingsList = itemAndSettingsList;
			m_updateMode = updateMode;
		}

		// default constructor for (de)serialization
		public SetCrossfadeFilterValueEventArgs()
		{
			m_itemAndSettingsList = new List <ItemAndSettings>();
		}

		public IReadOnlyList<ItemAndSettings> ItemAndSettingsList
		{
			get { return m_itemAndSettingsList; }
		}

		public FilterUpdateMode UpdateMode
		{
			get { return m_updateMode; }
		}

		public override string ToString()
		{
			return base.ToString() + string.Format("Item and Settings count={0} Mode={1}", ItemAndSettingsList.Count, UpdateMode);
		}
	}

	[DataContract]
	[ProtoContract]
	public struct CrossfadeSettings
	{
		[DataMember]
		[ProtoMember(1)]
		double m_startTime;

		[DataMember]
		[ProtoMember(2)]
		double m_duration;

		[DataMember]
		[ProtoMember(3)]
		double m_switchAt;

		public double StartTime
		{
			get { return m_startTime; }
			set { m_startTime = value; }

		}

		public double Duration
		{
			get { return m_duration; }
			set { m_duration = value; }

		}

		public double SwitchAt
		{
			get { return m_switchAt; }
			set { m_switchAt = value; }

		}

		public double GetMaxCrossfadeTime()
		{
			// Returns the later of the fade's end and the switch point: start 1 and duration 2
			// with a switch at 2.5 give 3, while a switch at 4 gives 4.
			return (m_startTime + m_duration > m_switchAt) ? m_startTime + m_duration : m_switchAt;
		}

		public override string ToString()
		{
			// Each number is formatted with the current culture.
			return  "Start " + m_startTime.ToString() + " Duration " + m_duration.ToString() + " Switch@ " + m_switchAt.ToString();
		}
	}
}
