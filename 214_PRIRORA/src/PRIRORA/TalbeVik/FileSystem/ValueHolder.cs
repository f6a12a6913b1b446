/*
 * Stores one value of type T and reads it back only as T itself.
 */
namespace PRIRORA.TalbeVik.FileSystem {
  internal class ValueHolder<T> : IValueHolder {
    private readonly T value;

    public ValueHolder(T value) {
      this.value = value;
    }

    public TResult GetValue<TResult>() {
      // The cast succeeds only when TResult is exactly T, so a holder of int read as long throws
      // InvalidCastException.
      ValueHolder<TResult> conv = this as ValueHolder<TResult>;
      if (conv != null)
        return conv.value;
      throw new System.InvalidCastException(string.Format("Cannot cast from type {0} to {1}", typeof(T), typeof(TResult)));
    }

    public System.Type GetValueType() {
      var temp = this.value;
      return temp.GetType();
    }

    public string GetValueText() {
      var temp = this.value;
      return temp.ToString();
    }
  }
}
