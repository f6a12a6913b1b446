/*
 * Holds a destination host type marked obsolete, which does nothing at run time. Apart from
 * returning its trace type name, each override is empty or returns null, so it never builds,
 * fires, or hands out a memento or settings. Its nested memento still declares one integer member
 * under ProtoMember 1, with an accessor that returns it.
 */
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes.Events;
using System;
using PRIRORA.EventManagement;

namespace EventManagement
{
	internal class XmlFileLayoutOutlineAttribute: EventDestinationHost
	{
		#region Constructors
		/// <summary>
		/// The base gets zero routing ids and a null trace source.
		/// </summary>
		[Obsolete("UserKeyTallyEventDestinationHost isn't used anymore")]
		public XmlFileLayoutOutlineAttribute()
				: base (0, 0, null)
		{
		}
		#endregion

		protected override string DebugTracableTypeName
		{
			get
			{
				return "UserKeyTallyEventDestinationHost";
			}
		}

		#region Outline / Snapshot Loading

		public override void Build()
		{
		}

		protected override void Update()
		{
		}

		#endregion

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
		}

		#region Configuration / Settings

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return null;
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return null;
		}

		#endregion

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			return null;
		}

		[ProtoBuf.ProtoContract]
		public class ImageLoaderOutlineAttribute: EventDestinationHostMemento
		{
			#region Data
			/// <summary>
			/// Member number 1 fixes where this integer sits in the serialized data.
			/// </summary>
			[ProtoBuf.ProtoMember(1)]
			private readonly int userKey;
			#endregion Data

			public ImageLoaderOutlineAttribute()
			{
			}

			public ImageLoaderOutlineAttribute(int eventRoutingId, int parentRoutingId, int key)
					: base (eventRoutingId, parentRoutingId)
			{
				userKey = key;
			}

			#region Accessors

			public int ToggleQueue
			{
				get
				{
					return userKey;
				}
			}

			#endregion Accessors
		}
	}
}
