/*
 * Base for editors of one device memory word. Derived classes report the current value through
 * ViewDevice and handle words read from memory in DetachCondition. During registration it consumes
 * one word from a DriveContext, and on request it writes the current value back through the
 * context's writer.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.UtilsLib;
#pragma warning disable 1591


namespace PRIRORA.IODevice.Memory
{
	[SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Design requirement" )]
	public abstract class MenuSerializer : NodeEditor
	{
		public const int sessionID = 2;
		public const int cancelList = 1;
		public const int childWindow = 16;


		public abstract ushort ViewDevice { get; }


		protected abstract void DetachCondition( ushort childHandler );


		protected internal MenuSerializer( QueueAttribute childHandler, uint sessionPosition ) : base( childHandler, sessionPosition ) {}


		public override ushort BatchBuildTemplate
		{
			get { return cancelList; }
		}
		
		
		public virtual DeploymentManager[] ClearCondition
		{
			get { return null; }
		}


		protected virtual void ClearMethod()
		{
			// With direct write support, the current value is pushed to memory. Otherwise the word
			// is read and handled as if it had arrived from memory.
			if( ExitAspect )
			{
				var interface1 = ListPath;
				if( interface1 != null ) interface1.AttachContext( FormatCondition, ViewDevice );
			}
			else
			{
				ushort childHandler;
				if( ReplacePartition( out childHandler ) )
				{
					DetachCondition( childHandler );
				}
			}
		}


		public bool ReplacePartition( out ushort childHandler )
		{
			childHandler = 0;
			
			var reader = SaveEditor;
			if( reader == null ) return false;
			
			childHandler = reader.RebuildStore( FormatCondition );
			
			return true;
		}
		
		
		public sealed override ushort RegisterConfig( DriveContext childHandler, uint sessionPosition )
		{
			// The word under the cursor is read before the cursor moves on by one, so an exhausted
			// window throws before anything is handled.
			var sessionPosition1 = ControlHelper.SearchServer( childHandler.CloseConfig() );

			childHandler.AttachContext( cancelList );
			DetachCondition( sessionPosition1 );
			
			return cancelList;
		}
		
		
		public bool DeleteActivity()
		{
			if( !ExitAspect ) return false;
			
			var writer = ListPath;
			// Returns false when direct writing is unsupported, when there is no writer, or when
			// the writer reports failure.
			if( writer == null || !writer.AttachContext( FormatCondition, ViewDevice ) ) return false;
			
			return true;
		}


		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					var buttons = ClearCondition;
					if( buttons != null ) ActionConverterPaneSite.LoadMenuItem( buttons );
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
		
		
		public static int[] EnableFile( ushort childHandler, ushort sessionPosition )
		{
			int[] changedBits = null;

			// Example: 0x0005 and 0x0003 differ in bits 1 and 2, giving [1, 2]. Equal words give
			// an empty array.
			changedBits = Enumerable.Range( 0, childWindow )
				.Where( i => { var bit = 1 << i; return ( childHandler & bit ) != ( sessionPosition & bit ); } )
				.ToArray();

			return changedBits;
		}
	}
}
