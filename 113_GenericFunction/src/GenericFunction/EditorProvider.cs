/*
 * Class attribute naming a grouping, with a lookup that reads it from an object's runtime type,
 * inherited attributes included, and falls back to a supplied default.
 */
using System;

namespace PRIRORA.GenericFunctionLib
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class EditorProvider : Attribute
    {
        public EditorProvider(string nextPropStore)
        {
            Grouping = nextPropStore;
        }

        public string Grouping { get; private set; }

        public static string EnablePane(object nextPropStore, string syncObjectCache)
        {
            object[] attribs = nextPropStore.GetType().GetCustomAttributes(typeof(EditorProvider), true);

            // Any count other than one, including none, yields the fallback.
            if (attribs.Length != 1)
                return syncObjectCache;

            return ((EditorProvider)attribs[0]).Grouping;
        }
    }
}
