/*
 * Holds a property's attribute together with that property's value, as built by
 * DialogSite.CleanEditor.
 */
using System;

namespace PRIRORA.UtilsLib {
  public class BuilderEditor< T0, T1 > where T0 : Attribute {
    public readonly T0 propertyAttribute;
    public readonly T1 propertyValue;

    public BuilderEditor( T0 aPropertyAttribute, T1 aPropertyValue ) {
      propertyAttribute = aPropertyAttribute;
      propertyValue = aPropertyValue;
    }
  }
}
