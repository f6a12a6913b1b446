/*
 * Lets types list other types through repeatable attributes. A provider reports the listed types
 * by reading those attributes from its own runtime type and flattening them into one sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Snapshotting
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class SnapshottableTypesAttribute : Attribute
    {
        private readonly HashSet<Type> m_types;

        public SnapshottableTypesAttribute(params Type[] types)
        {
            m_types = new HashSet<Type>(types);
        }

        public HashSet<Type> Types => m_types;
    }

    public abstract class SnapshottableTypesProvider
    {
        protected SnapshottableTypesProvider()
        {
        }

        public virtual IEnumerable<Type> Types
        {
            get
            {
                // Uses GetType(), so attributes on the derived class are read. A type listed on
                // two attributes appears twice.
                return AttributeHelpers.GetAttributes<SnapshottableTypesAttribute>(GetType(), false)
                                       .SelectMany(attr => attr.Types);
            }
        }
    }
}
