using System;
using System.Globalization;

namespace PRIRORA.TalbeVik
{
   /// <summary>
   /// Holds a value of a fixed type behind the untyped ITypedValue
   /// interface, so that it can be read back by type.
   /// </summary>
   /// <typeparam name="T">Type of the held value</typeparam>
    internal class TypedValue<T> : ITypedValue
   {
      private readonly T value;
      public TypedValue(T value)
      {
         this.value = value;
      }

      /// <summary>
      /// Returns the held value as the requested type
      /// </summary>
      /// <returns>
      /// the held value
      /// </returns>
      /// <exception cref="InvalidCastException">Generated if 
      /// unable to convert types.</exception>
      public TResult GetValue<TResult>()
      {
         // Matches only when TResult is exactly T, with no numeric or user conversion, so an int
         // held value read as long throws.
         if (this is TypedValue<TResult> currentToken)
            return currentToken.value;

         string message = String.Format(CultureInfo.InvariantCulture,
            "Cannot cast from type {0} to {1}", typeof(T), typeof(TResult));
         throw new InvalidCastException(message);
      }

      /// <summary>
      /// This is the runtime type of the held value, which may be a subtype of T.
      /// </summary>
      public Type GetValueType() => value.GetType();

      public string GetValueString() => value.ToString();
   }
}
