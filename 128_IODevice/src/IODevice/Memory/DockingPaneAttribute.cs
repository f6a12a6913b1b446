/*
 * Memory reader base. Two abstract members, supplied by derived classes, read a word at an
 * address. Every other read member returns a fixed empty result: false with a null array, an empty
 * string or an empty array.
 */
using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	[SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Design requirement" )]
	internal abstract class DockingPaneAttribute : PackageProvider
	{
		public abstract ushort RebuildStore( uint childHandler );
		public abstract ushort DisconnectServer( uint childHandler );
		
		
		protected DockingPaneAttribute() {}


		public bool SearchServer( string childHandler, ushort sessionPosition, TeltanexType idInstance, out ushort[] userDataAvailable )
		{
			userDataAvailable = null;
			return false;
		}


		public string OrderDisk( ushort[] childHandler ) { return String.Empty; }
		public ushort[] RebuildStore( uint childHandler, uint sessionPosition ) { return new ushort[0]; }
		public string AttachAssistant( uint childHandler, uint sessionPosition ) { return String.Empty; }
	}
}
