/*
 * Attribute that holds one DiskStreamRegistryTree, exposed as FormatSpecifier; AllowMultiple false
 * permits at most one per target.
 */
using System;
namespace PRIRORA.IODevice
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class OptionsManagerRegistryTree : Attribute
	{
		public OptionsManagerRegistryTree(DiskStreamRegistryTree urlList)
		{
			m_formatSpecifier = urlList;
		}
		public DiskStreamRegistryTree FormatSpecifier
		{
			get
			{
				return m_formatSpecifier;
			}
		}
		readonly DiskStreamRegistryTree m_formatSpecifier;
	}
}
