/*
 * Creates one MethodLayoutServerLayout<TValue> per index in HideRegistry, all seeded with the same
 * default value, passes them to CopyPackage and then calls NavigatePackage. ToArray builds the
 * items once, before they are passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
	public sealed class DeviceResolverServerLayout<TValue> : CommandEventArgsServerLayout where TValue : struct
	{
		static DeviceResolverServerLayout() 
		{
		}
		public DeviceResolverServerLayout(ReferenceServiceServerLayout.FileOptionsServerLayout context, uint address, string name, TValue defaultValue) : base(context, address, 2, name) 
		{
			CopyPackage(EnableQueue(defaultValue));
			NavigatePackage();
		}
		private IEnumerable<MethodLayoutServerLayout<TValue>> EnableQueue(TValue defaultValue) 
		{
			return (from index in HideRegistry
				select new MethodLayoutServerLayout<TValue>(this, (ushort)index, EditDockingPane, defaultValue)).ToArray<MethodLayoutServerLayout<TValue>>();
		}
	}
}
