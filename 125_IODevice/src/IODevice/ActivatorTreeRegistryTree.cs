/*
 * Attribute that carries one string, exposed as Title; AllowMultiple lets several be stacked on
 * the same target.
 */
using System;

namespace PRIRORA.IODevice
{

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public  class ActivatorTreeRegistryTree : Attribute
	{

		public ActivatorTreeRegistryTree(string urlList)
		{
			 m_title = urlList;
		
	  }

		public string Title
		{
      get {return m_title;}

		}

	  readonly string m_title; 
	}
}
