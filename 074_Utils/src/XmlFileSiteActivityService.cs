/*
 * Implements IDeepCloneable with a DeepClone that always throws NotSupportedException.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	abstract class XmlFileSiteActivityService : IDeepCloneable
	{
		public object DeepClone()
		{
			throw new NotSupportedException();
		}
    }
}
