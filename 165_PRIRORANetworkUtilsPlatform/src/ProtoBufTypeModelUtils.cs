using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf.Meta;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Class Maintains and builds the ProtoBuf Model to use for ProtoBuf serialization.
    /// </summary>
    public class ProtoBufTypeModelUtils : Singleton<ProtoBufTypeModelUtils>
    {
        /// <summary>
        /// Default Constructor, which uses the default Model
        /// </summary>
        public ProtoBufTypeModelUtils()
        {
            // The process-wide default model is used, so types added here affect every user of the
            // default model.
            m_model = RuntimeTypeModel.Default;
        }

        /// <summary>
        /// ExtraTypeInfo: Class containing information about an extra base type, and its subtypes
        /// </summary>
        private class ExtraTypeInfo
        {
            /// <summary>
            /// Default Constructor, which prepares the subtype container
            /// </summary>
            public ExtraTypeInfo()
            {
                SubTypes = new List<Type>();
            }

            /// <summary>
            /// Base Type to store for this invocation
            /// </summary>
            public Type BaseType { get; set; }

            /// <summary>
            /// SubTypes of the base type
            /// </summary>
            public List<System.Type> SubTypes { get; set; }
        }

        /// <summary>
        /// Getter for the ProtoBuf Model used for serialization for this type.
        /// </summary>
        public  RuntimeTypeModel Model => m_model;

        /// <summary>
        /// Get whether or not the protobuf runtime type model currently includes extra types.
        /// </summary>
        public bool ExtraTypesIncluded => m_extraTypesIncluded;

        /// <summary>
        /// Method to add a subtype to a base type.  If the base type is not yet added to the extra type list,
        /// this method adds it here.
        /// </summary>
        /// <param name="baseType">Base type to update</param>
        /// <param name="extraSubType">SubType to add</param>
        /// <exception cref="InvalidOperationException">If the extra types for the protobuf model are included already</exception>
        public void AddExtraSubType(Type baseType, Type extraSubType)
        {
            // The same lock guards the flag and the dictionary, so no type can be added while the
            // model is being built.
            lock (m_lock)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(AddExtraSubType)} \"{{0}}\" for \"{{1}}\"", extraSubType, baseType);
                if (m_extraTypesIncluded)
                {
                    // Once the types are compiled into the model, later additions would never be
                    // serialized, so they are rejected.
                    throw new InvalidOperationException($"Too late to add extra types for ProtoBuf!");
                }

                // Guarantees the base entry exists, so the lookup below always finds it.
                AddExtraBaseType(baseType);

                if (m_extraTypes.ContainsKey(baseType.ToString()))
                {
                    var info = m_extraTypes[baseType.ToString()];

                    // Adding the same subtype twice is ignored, so it never gets two tags.
                    if (!info.SubTypes.Contains(extraSubType))
                    {
                        info.SubTypes.Add(extraSubType);
                    }
                }
            }
        }

        /// <summary>
        /// Method to add a base type to the list of types to add into the model.  If more subtypes for the given 
        /// base type need to be appended, this can be called again and the subtypes added with another call.
        /// </summary>
        /// <param name="baseType">Base type of the type to add to the Model</param>
        /// <exception cref="InvalidOperationException">If the extra types for the protobuf model are included already</exception>
        public void AddExtraBaseType(Type baseType)
        {
            lock (m_lock)
            {
                if (m_extraTypesIncluded)
                {
                    throw new InvalidOperationException($"Too late to add extra types for ProtoBuf!");
                }

                // Entries are keyed by the type's ToString, so two types with the same full name
                // share one entry.
                if (!m_extraTypes.ContainsKey(baseType.ToString()))
                {
                    m_extraTypes.Add(baseType.ToString(), new ExtraTypeInfo() {BaseType = baseType});
                }
            }
        }

        /// <summary>
        /// Including all extra types in the model in one go.
        /// </summary>
        public void IncludeExtraTypesInModel()
        {
            lock (m_lock)
            {
                // Calling this again does nothing; the model is built only once.
                if (m_extraTypesIncluded)
                {
                    return;
                }

                foreach (var extraType in m_extraTypes.Values)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(IncludeExtraTypesInModel)} for {{0}}", extraType.BaseType.ToString());

                    // Uses the base type already in the model, or adds it with default behaviour
                    // applied.
                    var metaType = m_model[extraType.BaseType] ?? m_model.Add(extraType.BaseType, true);
                    // New subtype tags start above any existing ones; with existing subtypes on 3
                    // and 5, the new ones get 6, 7, and so on.
                    int tag = GetNextFreeTag(metaType);

                    foreach (var subtype in extraType.SubTypes)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(IncludeExtraTypesInModel)} adding subtype {{0}} for {{1}}", subtype.ToString(), extraType.BaseType.ToString());
                        // Tags follow the order in which the subtypes were added, so that order
                        // must be the same on both ends of a connection.
                        metaType.AddSubType(tag++, subtype);
                    }
                }

                // Set before compiling, so a failing compile still blocks later additions.
                m_extraTypesIncluded = true;
                
                // Compile in place, then touch the known types to force their preparation.
                CompileAndTest();
            }
        }

        private void CompileAndTest()
        {
            int now = Environment.TickCount;
            m_model.CompileInPlace();

            // Use an LINQ expression to force further compilation and other operations.
            var _ = ValueEventArgs.GetKnownTypes().Select(type => Model[type]).Aggregate(0, (current, tmp) => current + tmp.GetHashCode());

            // TickCount is in milliseconds, and the difference stays correct across wrap-around.
            s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(CompileAndTest)} Took {{0}}", Environment.TickCount - now);
        }

        private int GetNextFreeTag(ProtoBuf.Meta.MetaType metaType)
        {
            int freeTag = 1;

            foreach (var field in metaType.GetFields())
            {
                if (field.FieldNumber > freeTag)
                {
                    freeTag = field.FieldNumber;
                }
            }

            foreach (var subtype in metaType.GetSubtypes())
            {
                // Only the highest field number matters; gaps between lower tags are not reused.
                if (subtype.FieldNumber > freeTag)
                {
                    freeTag = subtype.FieldNumber;
                }
            }

            // Returns one past the highest tag, or 2 when there are no subtypes or fields, since freeTag
            // starts at 1.
            return freeTag + 1;
        }
        private readonly RuntimeTypeModel m_model;
        private bool m_extraTypesIncluded = false;
        private Dictionary<string, ExtraTypeInfo> m_extraTypes = new Dictionary<string, ExtraTypeInfo>();
        private static SeverityTraceSource s_trace = new SeverityTraceSource("ProtoBufTypesUtils", SourceLevels.Error);
        private readonly object m_lock = new object();
    }
}
