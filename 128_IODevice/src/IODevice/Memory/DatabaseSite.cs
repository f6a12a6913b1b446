/*
 * Memory writer base. Derived classes supply the single-word write at an address, while the array
 * and string write overloads always return false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.UtilsLib;

#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	[SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Design requirement" )]
	internal abstract class DatabaseSite : NetworkHelper
	{
		public abstract bool AttachContext( uint childHandler, ushort sessionPosition );


		protected DatabaseSite() {}
		
		
		public bool AttachContext( uint childHandler, ushort[] sessionPosition ) { return false; }
		public bool CloseConfig( uint childHandler, string sessionPosition, ushort idInstance, TeltanexType userDataAvailable ) { return false; }
	}
}
