/*
 * An enum function that raises messageInstance whenever the AssistantStream method
 * QuoteDomainAndClearServer is called, and on a hardware update only while
 * rootCaption.AllocateSymbol is true. Its current value is read through TestConfigAndClearServer,
 * and its snapshot storage uses the owner's EnablePath.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;

namespace AudioServer
{
	class ImageDictionary<T> : EnumGenericFunction<T>, AssistantStream where T : struct
	{
		public event EventHandler messageInstance;
		private void OnMessageInstance()
		{
			EventHandler handler = messageInstance;
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		public ImageDictionary(string name, AssignerRegularity regularity, int channel, int subChannel,
			String[] legends, BitmapEventArgs owner, EnumValueEventArgs<T> defaultValue, IEnumerable<T> allowedValues = null)
			: base(defaultValue, allowedValues, false)
		{
			rootCaption = owner;
			SetFunctions(new EnumGenericAssignerFunction<T>(name, regularity,
				channel, subChannel, legends, this),
				new SnapshotStorageGenericStorage(this, owner.EnablePath, null),
				new NoGenericGrouping(this));
		}

		public T TestConfigAndClearServer
		{
			get { return CurrentEnumValue.EnumValue; }
		}

		void AssistantStream.QuoteDomainAndClearServer()
		{
			OnMessageInstance();
		}


		protected override void UpdateHardware()
		{
			// With AllocateSymbol false a hardware update raises no event; the interface call
			// above still does.
			if(rootCaption.AllocateSymbol)
			{
				OnMessageInstance();
			}
		}

		/// <summary>
		/// Assigned once in the constructor from the owner argument.
		/// </summary>
		protected readonly BitmapEventArgs rootCaption;
	}
}
