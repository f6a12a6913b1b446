/*
 * Abstract TemplateHelperPaneSite subclass whose AttachAssistant and LocalHost properties throw
 * NotSupportedException on every read.
 */
using System;
using PRIRORA.SolraLor.Domains;


namespace PRIRORA.RoutingEngine
{

	internal abstract class ImageOptionsPaneSite : TemplateHelperPaneSite
	{
		protected ImageOptionsPaneSite()
		{
		}


		public Utils.ResourceLayoutPaneSite AttachAssistant
		{
			get { throw new System.NotSupportedException(); }
		}

		public PRIRORA.SolraLor.Domains.Host LocalHost
		{
			get { throw new System.NotSupportedException(); }
		}
	}
}
