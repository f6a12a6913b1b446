/*
 * Base for headers that only report a size: subclasses supply the word count, and asking for
 * header words throws NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
	internal abstract class SizedHeader : FunctionHelper
	{
		public abstract uint ViewMenuItemAndPublishAssistant
		{
			get;
		}

		IEnumerable<uint> FunctionHelper.SaveTemplateAndPublishAssistant(IEnumerable<uint> words)
		{
			throw new NotSupportedException();
		}
	}
}
