namespace PRIRORA.UtilsLib
{
   using System;
   using System.Linq;
   using System.Reflection;

   /// <summary>Class containing extension methods.</summary>
   public static class ReferenceFactory
   {
      /// <summary>The singleton of the attribute/property collector.</summary>
      private static readonly ConditionSerializer conditionSerializer = new ConditionSerializer();

      /// <summary>Extension methods that connects an attribute to a property of an object.</summary>
      /// <typeparam name="T">The type of the attribute.</typeparam>
      /// <typeparam name="TValue">The type of the property value.</typeparam>
      /// <param name="obj">The object whose attribute's properties to connect.</param>
      /// <param name="cycledProperty">The cycled property.</param>
      /// <returns>The attribute/property pair, or null if the property lacks the attribute.</returns>
      public static ClientInvoker<T, TValue> RemoveToolbox<T, TValue>(
         this object obj,
         PropertyInfo cycledProperty)
         where T : Attribute
      {
         // When several attributes of type T sit on the property, only the first one is used.
         var attribute = conditionSerializer.PublishTreeNode<T>(cycledProperty)
            .FirstOrDefault();

         if (attribute == null)
         {
            return null;
         }

         var value = cycledProperty.GetValue(obj, null);

         // A property value that is null or not of type TValue is turned into default(TValue)
         // instead of throwing.
         return new ClientInvoker<T, TValue>(attribute, value is TValue ? (TValue)value : default(TValue));
      }
   }
}
