/*
 * Lazily created single registry of EventInputAction entries; Lazy<T> builds it on the first
 * SaveStore read and the private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;
namespace IOActionManagement
{
	internal sealed class ComponentTreeConditionInfo : PageOptionsConditionInfo<EventInputAction>
	{
		private static readonly Lazy<ComponentTreeConditionInfo> instance = new Lazy<ComponentTreeConditionInfo>(() => { return new ComponentTreeConditionInfo(); });
		public static ComponentTreeConditionInfo SaveStore
		{
			get
			{
				return instance.Value;
			}
		}


		private ComponentTreeConditionInfo()
		{
		}
	}
}
