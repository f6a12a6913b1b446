/*
 * Holds a serializable list of routing subjects together with a subject style, an IO style and a
 * total component count. Constructors copy the input into a private array. Readers get either a
 * copy of that array or an enumerator over it, so the collection's contents don't change after
 * construction. DeepClone builds a new collection from copies of the subjects with the same
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.Routing
{
    [DataContract]
    public class SubjectCollection : IDeepCloneable, IEnumerable<RoutingAssignerArgs.Subject>
    {
        /// <summary>
        /// Shared instance built by the private constructor, with no subjects, style NotSet, IO
        /// style None and a total component count of 0.
        /// </summary>
        public static readonly SubjectCollection Empty = new SubjectCollection();

        [DataMember]
        private readonly RoutingAssignerArgs.Subject[] m_subjects;

        [DataMember]
        private readonly RoutingAssignerArgs.SubjectStyle m_style;

        [DataMember]
        private readonly ushort m_totalComponentCount;

        [DataMember]
        private readonly RoutingAssignerArgs.IoStyle m_ioStyle;

        public SubjectCollection(IEnumerable<RoutingAssignerArgs.Subject> subjects, RoutingAssignerArgs.IoStyle ioStyle, RoutingAssignerArgs.SubjectStyle style, ushort totalComponentCount = 0)
        {
            // ToArray takes a snapshot, so later changes to the caller's sequence don't reach this
            // collection; the sequence must not be null.
            m_subjects = subjects.ToArray();
            m_style = style;
            m_ioStyle = ioStyle;
            m_totalComponentCount = totalComponentCount;
        }
        
        /// <summary>
        /// A null subject gives an empty collection, but its style is still Single rather than
        /// NotSet.
        /// </summary>
        public SubjectCollection(RoutingAssignerArgs.Subject subject, RoutingAssignerArgs.IoStyle ioStyle, ushort totalComponentCount = 0)
            : this(subject == null 
                ? Enumerable.Empty<RoutingAssignerArgs.Subject>() 
                : new[] { subject }, ioStyle, RoutingAssignerArgs.SubjectStyle.Single, totalComponentCount)
        {
        }

        private SubjectCollection()
        {
            m_subjects = new RoutingAssignerArgs.Subject[0];
            m_style = RoutingAssignerArgs.SubjectStyle.NotSet;
            m_ioStyle = RoutingAssignerArgs.IoStyle.None;
        }

        public RoutingAssignerArgs.Subject[] Subjects
        {
            // Returns a shallow copy of the array. Callers may reorder or replace entries without
            // touching this collection, but the subject objects themselves are shared.
            get { return (RoutingAssignerArgs.Subject[])m_subjects.Clone(); }
        }
        
        public int Count
        {
            get { return m_subjects.Length; }
        }

        public RoutingAssignerArgs.SubjectStyle Style
        {
            get { return m_style; }
        }

        public ushort TotalComponentCount
        {
            get { return m_totalComponentCount; }
        }

        public RoutingAssignerArgs.IoStyle IOStyle
        {
            get { return m_ioStyle; }
        }

        public override string ToString()
        {
            return m_style + ": " + m_subjects.AsString(false, true);
        }
        
        public object DeepClone()
        {
            return new SubjectCollection(Subjects.DeepClones(), IOStyle, Style, TotalComponentCount);
        }

        public System.Collections.Generic.IEnumerator<RoutingAssignerArgs.Subject> GetEnumerator()
        {
            // For an array, AsEnumerable returns the same array, so this enumerates the internal
            // array directly.
            return m_subjects.AsEnumerable().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
