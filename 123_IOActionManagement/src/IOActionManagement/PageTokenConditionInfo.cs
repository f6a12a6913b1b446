/*
 * Lazily created single registry of GpiInputAction entries, built on the first SaveStore read; the
 * private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;
namespace IOActionManagement
{
	internal sealed class PageTokenConditionInfo : PageOptionsConditionInfo<GpiInputAction>
	{
		private static readonly Lazy<PageTokenConditionInfo> instance = new Lazy<PageTokenConditionInfo>(() => { return new PageTokenConditionInfo(); });
		public static PageTokenConditionInfo SaveStore
		{
			get
			{
				return instance.Value;
			}
		}


		private PageTokenConditionInfo()
		{
		}
	}
}
