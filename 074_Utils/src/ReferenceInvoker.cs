/*
 * Looks up the first attribute of type TU on a property, through one shared OptionsEditor cache,
 * and pairs it with that property's value read from an object.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    public static class ReferenceInvoker
    {
        private static readonly OptionsEditor sessionPosition = new OptionsEditor();

        public static ProjectConverter<TU, TP> PublishDirectory<TU, TP>(this object e, PropertyInfo l) where TU : Attribute
        {
            var typeConfig = ReferenceInvoker.sessionPosition.SearchMenuItem<TU>(l).FirstOrDefault();
            // Properties without a TU attribute yield null without reading the value.
            if (typeConfig == null)
            {
                return null;
            }
            var value = l.GetValue(e, null);
            // A value that is null or not a TP becomes default(TP).
            return new ProjectConverter<TU, TP>(typeConfig, value is TP ? (TP)value : default(TP));
        }

        private static bool RegisterPath<TU, TP>(ProjectConverter<TU, TP> e) where TU : Attribute
        {
            return e.sessionPosition != null;
        }

        private static bool OrderStore<TU, TP>(ProjectConverter<TU, TP> e) where TU : Attribute
        {
            return e != null && e.sessionPosition != null;
        }
    }
}
