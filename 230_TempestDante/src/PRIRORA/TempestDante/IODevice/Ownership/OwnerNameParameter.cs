using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
	/// <summary>
	/// A parameter type added specifically to make IO Ownership behave in Composer.
	/// </summary>
	public sealed class OwnerNameParameter :
		Parameter<string>
	{
		/// <summary>
		/// Registers the type once per process so parameters of this type are recognised as known
		/// types.
		/// </summary>
		static OwnerNameParameter()
		{
			Parameter.AddKnownTypes(typeof(OwnerNameParameter));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OwnerNameParameter"/> class.
		/// </summary>
		/// <param name="name">The name of the net parameter.</param>
		/// <param name="valueSetter">The value setter.</param>
		public OwnerNameParameter(string name, ISetsValue valueSetter)
			: base(name, valueSetter)
		{
			// Marks values for display as owner names rather than plain strings.
			this.DisplayAs = DisplayAs.OwnerName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OwnerNameParameter"/> class.
		/// This constructor facilitates deep cloning.
		/// </summary>
		/// <param name="other">The original parameter from which to copy the values.</param>
		public OwnerNameParameter(Parameter<string> other)
			: base(other)
		{
		}

		/// <summary>
		/// Creates an independent deep copy of this object.
		/// </summary>
		/// <returns>
		/// A deep copy of this object.
		/// </returns>
		public override object DeepClone() => new OwnerNameParameter(this);
	}
}
