using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Base class for things that make up device memory editors
	/// </summary>
	[SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Design requirement" )]
	public abstract class NodeEditor : PluginOptions, MenuSite
	{
		private readonly uint nodeCache;
		private QueueAttribute generatorInitialized;


		/// <summary>
		/// Number of bytes that if read from memory and updated to device memory with that memory address, will result in a full
		/// memory refresh. This is useful for <see cref="BuilderDesigner">building devices</see>.
		/// </summary>
		public abstract ushort BatchBuildTemplate { get; }
		
		
		/// <summary>
		/// Implemented by derived classes to handle registration of details
		/// </summary>
		/// <returns>Preferred callback stage</returns>
		public abstract ushort RegisterConfig( DriveContext childHandler, uint sessionPosition );


		/// <summary>
		/// Constructs editor
		/// </summary>
		/// <param name="childHandler">Optional memory editor context to use</param>
		/// <param name="sessionPosition">Address of memory handled by the editor</param>
		protected NodeEditor( QueueAttribute childHandler, uint sessionPosition )
		{
			// The context may be null; every accessor below then yields null or false instead of
			// throwing.
			Context = childHandler;
			
			nodeCache = sessionPosition;
		}


		/// <summary>
		/// Memory editor context
		/// </summary>
		public QueueAttribute Context
		{
			get { return generatorInitialized; }
			private set { generatorInitialized = value; }
		}
		
		
		/// <summary>
		/// Trace interface (if supported by the context)
		/// </summary>
		public SeverityTraceSource Trace
		{
			get
			{
				// Context is read once into a local so a concurrent Dispose clearing it cannot
				// cause a null dereference between the test and the use.
				var message = Context;
				return message == null ? null : message.Trace;
			}
		}
		
		
		/// <summary>
		/// Reader interface (if supported by the context)
		/// </summary>
		public PackageProvider SaveEditor
		{
			get
			{
				var message = Context;
				return message == null ? null : message.MemoryReader;
			}
		}
		
		
		/// <summary>
		/// Writer interface (if supported by the context)
		/// </summary>
		public NetworkHelper ListPath
		{
			get
			{
				var message = Context;
				return message == null ? null : message.MemoryWriter;
			}
		}


		/// <summary>
		/// Flag that's true if memory editor context can write direct to memory
		/// </summary>
		public bool ExitAspect
		{
			get
			{
				var message = Context;
				return message != null && message.CanWriteToMemory;
			}
		}
		
		
		/// <summary>
		/// Address in device memory of memory handled by the editor
		/// </summary>
		public uint FormatCondition
		{
			get { return nodeCache; }
		}
		
		
		/// <summary>
		/// Returns true as soon as one shared position differs; only the first min(length) elements
		/// are compared, so a longer array with an equal prefix counts as unchanged.
		/// </summary>
		public static bool FindLine( ushort[] childHandler, ushort[] sessionPosition )
		{
			for( var i = 0; i < childHandler.Length && i < sessionPosition.Length; i++ )
			{
				if( childHandler[i] != sessionPosition[i] ) return true;
			}

			return false;
		}


		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					// Dropping the context on dispose makes Trace, SaveEditor and ListPath return
					// null and ExitAspect return false from then on.
					Context = null;
				}
			}
			finally
			{
				// Runs in finally so the base cleanup happens even if clearing the context throws.
				base.Dispose( disposing );
			}
		}
		
		
		/// <summary>
		/// Memory editor context, used to access features needed for editors, such as memory access etc
		/// </summary>
		public interface QueueAttribute
		{
			/// <summary>
			/// Trace interface, if supported by the context
			/// </summary>
			SeverityTraceSource Trace { get; }
			
			
			/// <summary>
			/// Get if "write to memory" is supported directly, where memory editors can optimise their own memory writes if needed
			/// </summary>
			bool CanWriteToMemory { get; }
			
			
			/// <summary>
			/// Reader interface, if supported by the context
			/// </summary>
			PackageProvider MemoryReader { get; }


			/// <summary>
			/// Writer interface, if supported by the context
			/// </summary>
			NetworkHelper MemoryWriter { get; }
		}
	}
}
