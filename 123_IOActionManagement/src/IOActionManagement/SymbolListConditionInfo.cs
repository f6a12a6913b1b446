/*
 * Lazily created single registry of GpiOutputAction entries, built on first SaveStore access; the
 * private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;
namespace IOActionManagement
{
	internal class SymbolListConditionInfo : AspectSiteConditionInfo<GpiOutputAction>
	{
		private static readonly Lazy<SymbolListConditionInfo> instance = new Lazy<SymbolListConditionInfo>(() => { return new SymbolListConditionInfo(); });
		public static SymbolListConditionInfo SaveStore
		{
			get
			{
				return instance.Value;
			}
		}


		private SymbolListConditionInfo()
		{
		}
	}
}
