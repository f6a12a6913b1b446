using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Represents an address together with its validation result
	/// </summary>
	internal class ActivatorEventArgsConditionSet
	{
		private Address address;
		private Result result;

		/// <summary>
		/// Gets or sets the address to which <see cref="Result"/> belongs
		/// </summary>
		public Address Address
		{
			get { return this.address; }
			set { this.address = value; }
		}

		/// <summary>
		/// Gets or sets the validation result belonging to <see cref="Address"/>
		/// </summary>
		public Result Result
		{
			get { return this.result; }
			set { this.result = value; }
		}

		public override string ToString()
		{
			return
				new System.Text.StringBuilder()
					.Append(this.Address)
					.Append(" [")
					.Append(this.Result)
					.Append("]")
					.ToString();
		}
	}
}
