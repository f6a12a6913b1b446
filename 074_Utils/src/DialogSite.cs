/*
 * Extension method that pairs a property's first attribute of a given type with the property's
 * value on an object. All calls share one static attribute cache.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib {
  public static class DialogSite {
    private static readonly AssemblyType assemblyType = new AssemblyType();

    public static BuilderEditor< TPropertyAttribute, TValue > CleanEditor< TPropertyAttribute, TValue >
      ( this object o, PropertyInfo propertyInfo )
      where TPropertyAttribute : Attribute {
      var propertyAttribute = assemblyType.JoinMemory< TPropertyAttribute >( propertyInfo ).FirstOrDefault();
      if( propertyAttribute == null )
        return null;
      // A null value, or one of another type, becomes default(TValue) instead of throwing.
      var value = propertyInfo.GetValue( o, null );
      return new BuilderEditor< TPropertyAttribute, TValue >( propertyAttribute,
        value is TValue ? ( TValue ) value : default( TValue ) );
    }
  }
}
