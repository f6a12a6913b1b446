/*
 * Attribute that holds an LED colour, which ComponentTokenRegistryTree copies onto a built line
 * site. With no AttributeUsage it takes the defaults: any target, once per target.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
namespace PRIRORA.IODevice
{
	public class StoreLoaderRegistryTree : Attribute
	{
	  public StoreLoaderRegistryTree(LedColourType urlList)
		{
			m_ledColour = urlList;
			
  	}
    
		public LedColourType LedColour
		{
     
		  get 
			{
					return m_ledColour;
					
			}
		}

   	private readonly LedColourType m_ledColour;

	}
		
	
}
