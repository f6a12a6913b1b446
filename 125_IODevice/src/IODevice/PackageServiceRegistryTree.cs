/*
 * Attribute that holds a Type, exposed as FactoryType; with the default AllowMultiple it can be
 * applied only once to a target.
 */
using System;

namespace PRIRORA.IODevice
{

	[AttributeUsage(AttributeTargets.All)]
	public  class PackageServiceRegistryTree : Attribute
	{

		public PackageServiceRegistryTree(Type urlList)
		{
			 m_factoryType = urlList;
		
	  }

		public Type FactoryType
		{
      get {return m_factoryType;}

		}

	  readonly Type m_factoryType; 
	}
}
