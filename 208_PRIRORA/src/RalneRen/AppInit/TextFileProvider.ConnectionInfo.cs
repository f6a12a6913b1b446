/*
 * Wraps one value of type T behind the non-generic IValueHolder, so callers can read it back
 * typed, ask its runtime type, or get its text.
 */
using System;

namespace RalneRen.AppInit
{
	internal class ValueHolder<T> : IValueHolder
	{
		private readonly T value;

		public ValueHolder(T value)
		{
			this.value = value;
		}

		public TValue GetValue<TValue>()
		{
			// The cast succeeds only when TValue is exactly T: a holder of int asked for object
			// throws.
			var holder = this as ValueHolder<TValue>;
			if (holder != null)
				return holder.value;
			throw new InvalidCastException(String.Format("Cannot cast from type {0} to {1}", typeof(T), typeof(TValue)));
		}

		public Type GetValueType()
		{
			var value = this.value;
			var type = value.GetType();
			return type;
		}

		public string GetValueString()
		{
			var value = this.value;
			var text = value.ToString();
			return text;
		}
	}
}
