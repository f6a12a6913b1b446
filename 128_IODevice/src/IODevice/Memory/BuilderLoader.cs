using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	///   This class allows to access controls in a device's control memory as they would be
	///   a bit fields.
	/// </summary>
	public abstract class BuilderLoader : SymbolToken, DriveEventArgs, EmulatorQueue
	{
		/// <summary>
		/// Field width in bits; 16 / bitsPerField fields fit in one word, and any leftover high
		/// bits belong to no field.
		/// </summary>
		private readonly byte bitsPerField;
		private readonly object syncRoot = new object();
		private readonly string name;
		private ServerEditor[] parameters;
		private ushort wordValue;
		private readonly ushort fieldMask;

		/// <summary>
		///   Initializes a new instance of the <see cref="BuilderLoader" /> class.
		/// </summary>
		/// <param name="context"> The context. </param>
		/// <param name="address"> The address. </param>
		/// <param name="bitsPerField"> Number of bits per field. </param>
		/// <param name="name"> The name of this word. </param>
		protected BuilderLoader(ReferenceTree context, uint address, byte bitsPerField, string name)
			: base(context, address)
		{
			this.bitsPerField = bitsPerField;
			this.name = name;
			// Mask of bitsPerField low ones; for example 4 bits gives 0x000F.
			fieldMask = (ushort)(Math.Pow(2, this.bitsPerField) - 1);
		}

		/// <summary>
		///   Gets the indices.
		/// </summary>
		protected IEnumerable<int> GenerateSolution
		{
			get
			{
				// Integer division, so 3-bit fields give 5 fields and bit 15 is never covered.
				int indexCount = wrapperHandle / bitsPerField;
				return Enumerable.Range(0, indexCount);
			}
		}

		/// <summary>
		///   Gets a value indicating when parameters are present
		/// </summary>
		protected bool SearchToolbar
		{
			get { return parameters != null && parameters.Length > 0; }
		}

		/// <summary>
		///   Gets the access parameters.
		/// </summary>
		/// <value> The parameters. </value>
		public sealed override ServerEditor[] OpenConfig
		{
			get
			{
				ServerEditor[] result = parameters;
				return result;
			}
		}

		/// <summary>
		///   Gets value stored in the associated device attached to this object, representing
		///   the bit field word
		/// </summary>
		/// <returns> </returns>
		public override ushort ChangeNetwork
		{
			get
			{
				ushort result;
				// The word is read under the same lock that guards updates so a half-applied field
				// change is never seen.
				lock (syncRoot)
				{
					result = wordValue;
				}

				return result;
			}
		}

		/// <summary>
		///   Gets the name given to this word.
		/// </summary>
		/// <returns> </returns>
		public string ProcessFunction
		{
			get { return name; }
		}

		/// <summary>
		///   Reads the value of a bit-field from device memory.
		/// </summary>
		/// <returns> </returns>
		public bool RegisterNode(ushort index, out ushort value)
		{
			ushort existingValue;
			if (!ReduceNetwork(out existingValue))
			{
				value = 0;
				return false;
			}

			value = GetFieldValue(index, existingValue);
			return true;
		}

		/// <summary>
		///   Gets the value of a bit-field contained in a value of this word.
		/// </summary>
		/// <param name="index"> The index. </param>
		/// <param name="value"> The value. </param>
		private ushort GetFieldValue(ushort index, ushort value)
		{
			// Since word types are always unsigned types (UInt32 or UInt16), only bitwise operations should be performed

			int shiftLeft = index * bitsPerField;
			// The shift binds tighter than the mask: for 4-bit fields, index 2 of 0x1234 gives
			// (0x1234 >> 8) & 0xF = 2.
			int int32Value = value >> shiftLeft & fieldMask;
			return (ushort)int32Value;
		}

		/// <summary>
		///   Gets the parameter at the given index.
		/// </summary>
		/// <param name="index"> The index. </param>
		private ServerEditor GetParameter(int index)
		{
			// Callers must have set parameters first; a null array throws here as
			// NullReferenceException.
			if (index >= parameters.Length)
			{
				throw new ArgumentOutOfRangeException("parameterIndex");
			}

			return parameters[index];
		}

		/// <summary>
		///   Sets the synchronised value.
		/// </summary>
		/// <param name="newValue"> The new value. </param>
		protected sealed override void SortBitmap(ushort newValue)
		{
			bool parameterRefresh = false;
			lock (syncRoot)
			{
				foreach (int bitIndex in GenerateSolution)
				{
					ushort parameterValue = GetFieldValue((ushort)bitIndex, newValue);

					// Each parameter is expected to be a ushort invoker; any other type makes
					// converter null and the next line throws.
					var converter = GetParameter(bitIndex) as CommandInvoker<ushort>;
					// A field the parameter accepts is merged into the cached word; a rejected one
					// leaves the cached bits unchanged.
					if (converter.BuildMenuItem(parameterValue))
					{
						int bitShift = bitIndex * bitsPerField;
						var bitMask = ~(fieldMask << bitShift);

						//Keep all bits then clear one
						wordValue &= (ushort)bitMask;

						//Keep all bits then add new bit
						var fieldValue = (ushort)(parameterValue << bitShift);
						wordValue |= fieldValue;
					}
					else
					{
						parameterRefresh = true;
					}
				}

				// The write happens inside the lock so the pushed word matches the cache.
				if (parameterRefresh)
				{
					//Partial write - Replace existing parameters
					CleanTemplate();
				}
			}
		}

		/// <summary>
		///   Sets the parameters.
		/// </summary>
		/// <param name="symbols"> The parameters. </param>
		protected void NavigateCondition(IEnumerable<ServerEditor> symbols)
		{
			// Copied to an array so later changes to the source sequence do not affect the fields.
			parameters = symbols.ToArray();
		}

		/// <summary>
		///   Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns> A <see cref="System.String" /> that represents this instance. </returns>
		public override string ToString()
		{
			return String.Format("{0}.BitFieldWord[{1}][\"{2}\"]", Context, AttachProcess, ProcessFunction);
		}

		/// <summary>
		///   Sets the value pf a bit-field.
		/// </summary>
		/// <param name="index"> The index. </param>
		/// <param name="value"> The value. </param>
		public bool CheckSolution(ushort index, ushort value)
		{
			if (!JoinVector)
			{
				return false;
			}

			int shiftLeft = index * bitsPerField; //So that the specified mask will clear the target bits
			// For 4-bit fields at index 1 this is ~0x00F0, which keeps every bit except bits 4 to
			// 7.
			int negativeMask = ~(fieldMask << shiftLeft); //Erase previous value and retain others
			// The value is masked to the field width, so it stays within its own field.
			int fieldValue = (value & fieldMask) << shiftLeft;

			lock (syncRoot)
			{
				wordValue = (ushort)((wordValue & negativeMask) | fieldValue);

				// Without parameters only the cache changes, and success is still reported.
				if (SearchToolbar)
				{
					bool writeStatus = CleanTemplate();
					return writeStatus;
				}
			}

			return true;
		}
	}
}
