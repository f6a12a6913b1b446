/*
 * An InvalidOperationException that also carries the ElementInfo of the work element it concerns;
 * both constructors set it, one also wrapping an inner exception.
 */
using PRIRORA.ProjectLib;
using System;

namespace Project
{
	internal class TextFileOptionsMemoryResolver : InvalidOperationException
	{
		private ElementInfo sourceElementInfo;

		public ElementInfo SourceElementInfo
		{
			get
			{
				return sourceElementInfo;
			}
			set
			{
				sourceElementInfo = value;
			}
		}

		public TextFileOptionsMemoryResolver(string message, ElementInfo sourceElementInfo)
			: base(message)
		{
			SourceElementInfo = sourceElementInfo;
		}

		public TextFileOptionsMemoryResolver(string message, ElementInfo sourceElementInfo, Exception innerException)
			: base(message, innerException)
		{
			SourceElementInfo = sourceElementInfo;
		}
	}
}
