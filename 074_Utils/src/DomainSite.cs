/*
 * Abstract base whose explicit AddinSerializer<RawType> DisposeMenu overloads both throw
 * NotSupportedException unless a derived class re-implements the interface.
 */
namespace PRIRORA.UtilsLib
{
	using System;
	using System.Xml.Serialization;

	internal abstract class DomainSite<RawType> :
		AddinSerializer<RawType> where RawType :
		class
	{
		protected DomainSite()
		{
		}

		bool AddinSerializer<RawType>.DisposeMenu(Action<RawType> action)
		{
			throw new NotSupportedException();
		}

		T0 AddinSerializer<RawType>.DisposeMenu<T0>(Func<RawType, T0> action)
		{
			throw new NotSupportedException();
		}
	}
}
