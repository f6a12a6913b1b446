/*
 * Splits one 16-bit device word into equal-width bit fields and caches the whole word under a
 * lock. An incoming word is split field by field and each field is offered to a per-field
 * sub-object. When a sub-object accepts its field, the cache takes those bits; when one rejects
 * it, the cached word is written back. A derived class must supply the sub-objects through
 * AllocateRegistry before incoming words are handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Xml.Schema;
using PRIRORA.UtilsLib;


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Base class for bit fields in device memory
	/// </summary>
	[SuppressMessage( "Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Design requirement" )]
	public abstract class ConditionSite : MenuSerializer, MenuDictionary, RegistrySet
	{
		/// <summary>
		/// Field width in bits. The field count is 16 divided by it, so a width of 5 gives 3 fields
		/// and leaves bit 15 unused.
		/// </summary>
		private readonly byte sessionMap;
		private readonly string variableMap;
		private DeploymentManager[] addressEnabled;
		private ushort reasonList;
		private readonly ushort valuesMap;
		private readonly object rootVariable = new object();
		
		
		protected ConditionSite( QueueAttribute childHandler, uint sessionPosition, byte idInstance, string userDataAvailable ) : base( childHandler, sessionPosition )
		{
			sessionMap = idInstance;
			variableMap = userDataAvailable;
			// One field's mask. For example, width 4 gives 2^4 - 1 = 15 (0x000F).
			valuesMap = (ushort)( Math.Pow( 2, sessionMap ) - 1 );
		}


		protected IEnumerable<int> ChangeFunction
		{
			get
			{
				var elementCount = 16 / sessionMap;
				return Enumerable.Range( 0, elementCount );
			}
		}
		
		
		protected bool NavigateTemplate
		{
			get { return addressEnabled != null && addressEnabled.Length > 0; }
		}
		
		
		public sealed override DeploymentManager[] ClearCondition
		{
			get
			{
				var result = addressEnabled;
				
				return result;
			}
		}
		
		
		public override ushort ViewDevice
		{
			get
			{
				var lockTaken = false;
				ushort result;
				
				try
				{
					Monitor.Enter( rootVariable, ref lockTaken );
					
					result = reasonList;
				}
				finally
				{
					if( lockTaken ) Monitor.Exit( rootVariable );
				}

				return result;
			}
		}
		
		
		public string GenerateDrive
		{
			get { return variableMap; }
		}
		
		
		public bool UnregisterEditor( ushort childHandler, out ushort sessionPosition )
		{
			ushort childHandler1;
			// Returns false and 0 when the context has no memory reader. Otherwise it reads the
			// word at this editor's address and extracts the requested field.
			if( !ReplacePartition( out childHandler1 ) ) { sessionPosition = 0; return false; }
			
			sessionPosition = ClearMemory( childHandler, childHandler1 );

			return true;
		}
		
		
		private ushort ClearMemory( ushort childHandler, ushort sessionPosition )
		{
			// Example with width 4: field 2 of 0xABCD is shifted right by 8 and masked with 0xF,
			// giving 0xB.
			var shift = childHandler * sessionMap;
			var value1 = ( sessionPosition >> shift ) & valuesMap;

			return (ushort)value1;
		}
		
		
		protected sealed override void DetachCondition( ushort childHandler )
		{
			var changed = false;
			var lockTaken = false;
			
			try
			{
				Monitor.Enter( rootVariable, ref lockTaken );
				
				changed = false;

				foreach( var index in ChangeFunction )
				{
					var correctBits = ClearMemory( (ushort)index, childHandler );
					var hardware = DisposeSelection( index ) as ConditionSerializer<ushort>;

					// An accepted field replaces its bits in the cache. A rejected field leaves
					// the old bits in place, and the cache is then written back once after the
					// loop so that memory matches it.
					if( hardware.SplitBookmark( correctBits ) )
					{
						var vv = index * sessionMap;

						var maskOfBitsToRemove = ~( valuesMap << vv );
						reasonList &= (ushort)maskOfBitsToRemove;

						var value2 = (ushort)( correctBits << vv );
						reasonList |= value2;
					}
					else
					{
						changed = true;
					}
				}
				
				if( changed ) DeleteActivity();
			}
			finally
			{
				if( lockTaken ) Monitor.Exit( rootVariable );
			}
		}


		private DeploymentManager DisposeSelection( int childHandler )
		{
			if( childHandler >= addressEnabled.Length ) throw new ArgumentOutOfRangeException( "parameterIndex" );

			return addressEnabled[childHandler];
		}
		
		
		protected void AllocateRegistry( IEnumerable<DeploymentManager> childHandler ) { addressEnabled = childHandler.ToArray(); }
		

		public override string ToString()
		{
			return string.Format( "{0}.BitFieldWord[{1}][\"{2}\"]", Context, FormatCondition, GenerateDrive );
		}


		/// <summary>
		/// Updates the value of a single bit field
		/// </summary>
		/// <param name="childHandler">Index of value to set</param>
		/// <param name="sessionPosition">Value to set</param>
		/// <returns>True if the bit field was updated, false otherwise</returns>
		public bool ViewActivity( ushort childHandler, ushort sessionPosition )
		{
			// Without direct write support, nothing changes and false is returned.
			if( !ExitAspect ) return false;

			var shift = childHandler * sessionMap;

			var maskOfBitsToRemove = ~( valuesMap << shift );
			// The value is shifted without masking, so callers keep it within the field width. For
			// example, width 4, field 1 and value 5 clear bits 4 to 7 and OR in 0x50.
			var newValueBits = sessionPosition << shift;
			
			var lockTaken = false;
			
			try
			{
				Monitor.Enter( rootVariable, ref lockTaken );
				
				reasonList = (ushort)( ( reasonList & maskOfBitsToRemove ) | newValueBits );
				
				// When sub-objects are present, the new word is written at once and that write's
				// result is returned. Otherwise only the cache changes and the method returns
				// true.
				if( NavigateTemplate ) return DeleteActivity();
			}
			finally
			{
				if( lockTaken ) Monitor.Exit( rootVariable );
			}
			
			return true;
		}
	}
}
