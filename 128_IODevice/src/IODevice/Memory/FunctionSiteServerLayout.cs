/*
 * Creates one item per index in HideRegistry, passes them to CopyPackage and then calls
 * NavigatePackage. When useToolboxItems is true, the items are ToolboxListServerLayout, which take
 * no default. Otherwise they are TextFileLoaderServerLayout items seeded with defaultValue. Both
 * builders call ToArray, so the items are created once, before they are passed on, and not again
 * on each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
	public sealed class FunctionSiteServerLayout : CommandEventArgsServerLayout 
	{
		public FunctionSiteServerLayout(ReferenceServiceServerLayout.FileOptionsServerLayout context, uint address, string name, bool defaultValue, bool useToolboxItems = false) : base(context, address, 1, name) 
		{
			IEnumerable<GroupEventArgsServerLayout> items = useToolboxItems ? SortNode() : EnableQueue(defaultValue);
			CopyPackage(items);
			NavigatePackage();
		}
		private IEnumerable<GroupEventArgsServerLayout> EnableQueue(bool defaultValue) 
		{
			return (from index in HideRegistry
				select new TextFileLoaderServerLayout(this, (ushort)index, EditDockingPane, defaultValue)).ToArray<TextFileLoaderServerLayout>();
		}
		private IEnumerable<GroupEventArgsServerLayout> SortNode() 
		{
			return (from index in HideRegistry
				select new ToolboxListServerLayout(this, (ushort)index, EditDockingPane)).ToArray<ToolboxListServerLayout>();
		}
	}
}
