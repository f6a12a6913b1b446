/*
 * Lazily created single registry of MidiOutputAction entries; Lazy<T> builds it on first SaveStore
 * access and the private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;
namespace IOActionManagement
{
	internal class MenuItemServiceConditionInfo : AspectSiteConditionInfo<MidiOutputAction>
	{
		private static readonly Lazy<MenuItemServiceConditionInfo> instance = new Lazy<MenuItemServiceConditionInfo>(() => { return new MenuItemServiceConditionInfo(); });
		public static MenuItemServiceConditionInfo SaveStore
		{
			get
			{
				return instance.Value;
			}
		}


		private MenuItemServiceConditionInfo()
		{
		}
	}
}
