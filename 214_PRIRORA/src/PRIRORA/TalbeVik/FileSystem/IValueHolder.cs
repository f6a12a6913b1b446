/*
 * Gives untyped access to a held value, its runtime type and text.
 */
namespace PRIRORA.TalbeVik.FileSystem {
  internal interface IValueHolder {
    TResult GetValue<TResult>();

    System.Type GetValueType();

    string GetValueText();
  }
}
