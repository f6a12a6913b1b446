using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>This AssignerFunction derivative provides for a single enumerated type as output with a XXXXXdisable/enable-able input.</summary>
	/// <typeparam name="TEnum">The type of the enum that is the value for the function.</typeparam>
	public abstract class EnumAssignerFunction<TEnum> : DisableableAssignerFunction where TEnum : struct
	{
		/// <summary>
		/// Null means no restriction; it is copied as-is into the prepare data on every collation.
		/// </summary>
		private readonly TEnum[] _ValidEnumEntries;

		/// <summary>Initialise a new instance of this class.</summary>
		/// <param name="name">The name to give to this function.</param>
		/// <param name="regularity">The regularity for this function.</param>
		/// <param name="regular">The regular that this function is in.</param>
		/// <param name="index">The index of this function in its regular.</param>
		/// <param name="initialValue">The initial value this function has.</param>
		/// <param name="validEntries">The enumeration entries that are valid for this function - if null, all values of TEnum are valid.</param>
		protected EnumAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, TEnum initialValue,
									   TEnum[] validEntries = null)
			: base(name, regularity, regular, index,
				   DisplayAs.Enumeration,
				   new EnumValueEventArgs<TEnum>(initialValue),
				   InputValidity.XXXXXenabled, OutputValidity.XXXXXenabled,
				   DisplayUnits.Absolute)
		{
			_ValidEnumEntries = validEntries;
		}

		/// <summary>Overriden CollatePrepareData method to create the enumeration entry collection.</summary>
		protected override void CollatePrepareData()
		{
			if (PrepareData == null)
			{
				PrepareData = new EnumPrepareEventArgs<TEnum>();
			}
			(PrepareData as EnumPrepareEventArgs<TEnum>).ValidEnumEntries = _ValidEnumEntries;
			// The base is called last so that a base implementation sees the entries already set.
			base.CollatePrepareData();
		}

		/// <summary>Call this method to update all connected controls with a new enumerated value.</summary>
		public void SendEnumValueToDisplays(TEnum valueToSend)
		{
			SendToDisplays(new EnumValueEventArgs<TEnum>(valueToSend));
		}
	}

	/// <summary>A simple extension to this function type to permit a single method to be specified to handle
	/// value changes to the function (for example, dynamic switch functions).</summary>
	public class EventEnumAssignerFunction<TEnum> : EnumAssignerFunction<TEnum> where TEnum : struct
	{
		private readonly Action<TEnum> _ValueChangedAction;

		/// <summary>Initialise a new instance of this class.</summary>
		public EventEnumAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
 										 TEnum initialValue, Action<TEnum> action)
			: base(name, regularity, regular, index, initialValue, null)
		{
			_ValueChangedAction = action;
		}

		/// <summary>Handles the input of an enum-value.</summary>
		protected internal override void Input(ValueEventArgs e)
		{
			EnumValueEventArgs<TEnum> enumValue = e as EnumValueEventArgs<TEnum>;
			if (enumValue != null)
			{
				// There is no null check, so constructing with a null action makes every enum
				// input throw.
				_ValueChangedAction.Invoke(enumValue.EnumValue);
			}
		}
	}
}
