/*
 * Connects the ADC inputs of each hosted device's router card to a fixed table of 64 ADC parameter
 * control slots for one MADI port. The constructor builds every slot from the port's assigner
 * function arguments, then subscribes to the device collection so that each change rebuilds the
 * whole mapping. A rebuild first detaches every slot, then pairs each device's card inputs in
 * order with that device's block of 32 slots. Only devices at host index 0 or 1 get slots, and any
 * inputs beyond 32 per device are left unattached.
 */
namespace RouterCard.GenericControl
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;

	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.IOCard.Adc;
	using PRIRORA.IODevice;
	using PRIRORA.RouterCard.GenericControl;
	using PRIRORA.RouterCard;
	using PRIRORA.UtilsLib;

	sealed class DriveOptionsConditionSet
	{
		#region Fields (5) 

		/// <summary>
		/// Slots per device block; wrapperLength times wrapperAvailable equals nextHandler, so the
		/// two blocks cover the whole slot table.
		/// </summary>
		public const int wrapperLength = 32;
		public const int wrapperAvailable = 2;
		public const int nextHandler = 64;
		private readonly DeviceCollection devices;
		/// <summary>
		/// Indexed from 0, while each slot is constructed with a 1-based slot number, so slots[i]
		/// carries number i + 1.
		/// </summary>
		private readonly AdcParametersControlSlot[] slots;

		#endregion Fields 

		#region Constructors (1) 

		public DriveOptionsConditionSet(MadiPortDriver port, DeviceCollection devices)
		{
			PRIRORA.NetworkTypes.AssignerRegularity regularity;
			int firstArgument, secondArgument;
			port.GetAssignerFunctionArguments(out regularity, out firstArgument, out secondArgument);
			slots = CreateSlots(regularity, firstArgument, secondArgument);
			this.devices = devices;
			// The handler holds a reference to this instance, so the subscription keeps it
			// reachable for as long as the collection is.
			this.devices.CollectionChanged += OnDevicesCollectionChanged;
			AttachAdcs();
		}

		#endregion Constructors 

		#region Class Methods (1) 

		private static AdcParametersControlSlot[] CreateSlots(PRIRORA.NetworkTypes.AssignerRegularity regularity,
			int firstArgument, int secondArgument)
		{
			// Slot numbers run from 1 to 64 inclusive.
			return Enumerable.Range(1, DriveOptionsConditionSet.nextHandler).Select(slotNumber =>
				new AdcParametersControlSlot(regularity, firstArgument, secondArgument, slotNumber)).ToArray();
		}

		#endregion Class Methods 

		#region Event Response and Signal Handling Functions (1) 

		private void OnDevicesCollectionChanged(object sender, System.EventArgs e)
		{
			AttachAdcs();
		}

		#endregion Event Response and Signal Handling Functions 

		#region Methods (4) 
		// Private Methods (3) 

		/// <summary>
		/// Detaches all ADC sliders and then attaches the ADC inputs of each hosted device's
		/// router card to the slots of that device.
		/// </summary>
		private void AttachAdcs()
		{
			DetachAdcs();
			// Zip stops at the shorter sequence: a device with 40 inputs fills only its 32 slots,
			// and one with 5 inputs leaves 27 of its slots detached.
			foreach (var o in from entry in devices.Select(device => new { device, functions = SlotsForDevice(device.IndexOnHost) })
				from pair in SearchProject(entry.device as IHostsRouterCard).Zip(entry.functions, (adc, slot) => new { adc, slot })
				select pair)
			{
				o.slot.AttachAdc(o.adc);
			}
		}

		/// <summary>
		/// Detaches all ADC sliders.
		/// </summary>
		private void DetachAdcs()
		{
			foreach (var slot in slots)
			{
				slot.DetachAdc();
			}
		}

		/// <summary>
		/// For example, index 1 gives slots[32] to slots[63], which are slot numbers 33 to 64;
		/// index 2 or more gives no slots.
		/// </summary>
		private IEnumerable<AdcParametersControlSlot> SlotsForDevice(int indexOnHost)
		{
			return indexOnHost < wrapperAvailable
				? Enumerable.Range(indexOnHost * DriveOptionsConditionSet.wrapperLength, DriveOptionsConditionSet.wrapperLength).
				Select(index => slots[index]) : Enumerable.Empty<AdcParametersControlSlot>();
		}

		// Public Methods (1) 

		public static IEnumerable<CardInput> SearchProject(IHostsRouterCard host)
		{
			// Also reached when a device does not implement IHostsRouterCard, because the caller's
			// 'as' cast yields null.
			if (host == null)
			{
				return Enumerable.Empty<CardInput>();
			}
			var routerCard = host.RouterCard;
			if (routerCard == null)
			{
				return Enumerable.Empty<CardInput>();
			}
			var cardDrivers = routerCard.HostedIOCards;
			if (cardDrivers == null)
			{
				return Enumerable.Empty<CardInput>();
			}

			// Cards whose Adcs list is null are skipped, and the remaining lists are flattened in
			// card order; that order decides which slot each input lands in.
			return cardDrivers.Select(card => card.Adcs).WhereNotNull().SelectMany(
				adcs => adcs);
		}

		#endregion Methods 

		#region Nested Types (1) 

		[Export(typeof(IControlsMadiPorts))]
		private class MadiPortProcessor : IControlsMadiPorts
		{
			public MadiPortProcessor()
			{
			}

			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
			{
				// The new instance is not stored here; only its device collection subscription
				// keeps it alive.
				new DriveOptionsConditionSet(port, port.DevicesHost.HostedDevices);
			}
		}

		#endregion Nested Types 
	}
}
