/*
 * Builds a DeviceIO array for a slot from two settable counts. Analogue profiles get one
 * StoreResolverEditorSerializer per input and Dante profiles one DeploymentEditorSerializer per
 * output, each numbered from 1. Both counts start at 0, so they must be set before BuildDeviceIO
 * to yield any channels.
 */
using PRIRORA.WelveZo.Sample;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Ownership.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Sample;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.TempestDante.Sample;
using PRIRORA.TempestDante.JalveVik;
using System;
using System.Linq;
using PRIRORA.DanteStageBox.Nodeboss;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class StubLayoutEditorSerializer : DeviceIOBuilder
	{
		private ushort inputCount;

		private ushort outputCount;

		public StubLayoutEditorSerializer()
		{
		}

		public ushort InputCount
		{
			get
			{
				return this.inputCount;
			}
			set
			{
				this.inputCount = value;
			}
		}

		public ushort OutputCount
		{
			get
			{
				return this.outputCount;
			}
			set
			{
				this.outputCount = value;
			}
		}

		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			switch (ioFamilyProfile.IoStyle)
			{
				case IoStyle.None:
					{
						throw new ArgumentException();
					}
				case IoStyle.Analogue:
					{
						// Range(1, n) yields 1 to n, so an InputCount of 3 gives indexes 1, 2 and
						// 3, and 0 gives an empty array. ToArray runs the query at once, so the
						// captured profile is read immediately.
						return Enumerable.Range(1, this.InputCount)
							.Select(index => new StoreResolverEditorSerializer(ioFamilyProfile.Slot, index))
							.ToArray<DeviceIO>();
					}
				case IoStyle.Dante:
					{
						// Same numbering as the analogue case, driven by OutputCount.
						return Enumerable.Range(1, this.OutputCount)
							.Select(index => new DeploymentEditorSerializer(ioFamilyProfile.Slot, index))
							.ToArray<DeviceIO>();
					}
				default:
					{
						throw new ArgumentOutOfRangeException();
					}
			}
		}
	}
}
