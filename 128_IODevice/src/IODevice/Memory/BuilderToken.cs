using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Base class for devices that make up device memory editors
	/// </summary>
	[SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Design requirement" )]
	internal abstract class BuilderToken : NodeEditor
	{
		public abstract override ushort BatchBuildTemplate { get; }


		/// <summary>
		/// Builder devices have no context and address 0, so all context-based accessors return
		/// null or false.
		/// </summary>
		protected BuilderToken() : base( null, 0 ) {}
		
		
		public override ushort RegisterConfig( DriveContext childHandler, uint sessionPosition )
		{
			return (ushort)1;
		}
	}
}
