using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using ProtoBuf;

using Options;

namespace PRIRORA.NetworkTypes
{
    // These go in NetworkTypes so they can be serialised and used between the Operator and console.

    public static class ProcessingOrderElementEx
    {
        /// <summary>
        /// Returns the friendly label when one is listed, otherwise the enum member name, so
        /// elements with no entry still display.
        /// </summary>
        public static string DisplayName(this ProcessingOrderElement el)
        {
            return s_elemNames.ContainsKey(el)
                ? s_elemNames[el]
                : el.ToString();
        }

        /// <summary>
        /// Built once when the class is first used, so the InsertA label reflects IsBroadcastFamily
        /// at that moment and does not follow later changes. Both BusTrim and SimpleBusTrim show as
        /// "Trim".
        /// </summary>
        static private Dictionary<ProcessingOrderElement, string> s_elemNames =
            new Dictionary<ProcessingOrderElement, string>
            {
                { ProcessingOrderElement.AllPass,       "All Pass" },
                { ProcessingOrderElement.Fader2,        "Fader 2" },
                { ProcessingOrderElement.Dynamics1,     "Dyn 1" },
                { ProcessingOrderElement.Dynamics2,     "Dyn 2" },
                { ProcessingOrderElement.TalkbackInject,"TB Inj" },
                { ProcessingOrderElement.BusTrim,       "Trim" },
                { ProcessingOrderElement.InsertA,       Options.Options.IsBroadcastFamily ? "Ins" : "Ins A" },
                { ProcessingOrderElement.InsertB,       "Ins B" },
                { ProcessingOrderElement.SimpleBusTrim, "Trim" },
                { ProcessingOrderElement.BusSummer,     "Sum" },
            };
    }

    /// <summary>
    /// Notification from the console to the Operator telling the Operator the processing order is going to be displayed.
    /// </summary>
    [DataContract(Namespace = "", IsReference = false)]
    [ProtoContract]
    public class ProcessingOrderPrepareEventArgs : PrepareEventArgs
    {
        /// <summary>
        /// Elements in the bus signal path whose ProcessingOrder can be modified.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        List<ProcessingOrderElement> m_validElements = new List<ProcessingOrderElement>();

        /// <summary>
        /// For serialisation.
        /// </summary>
        public ProcessingOrderPrepareEventArgs()
        {
            // Default constructor
        }

        /// <summary>
        /// The setter stores the caller's list as is, without copying it.
        /// </summary>
        public List<ProcessingOrderElement> ValidElements
        {
            get { return m_validElements; }
            set { m_validElements = value; }
        }
        
        /// <summary>
        /// Return a clone of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public override object Clone()
        {
            // The base clone shares the list reference, so a fresh list is made here to keep edits
            // to the clone from reaching the original.
            var clone = (ProcessingOrderPrepareEventArgs)base.Clone();
            clone.m_validElements = new List<ProcessingOrderElement>(m_validElements);
            return clone;
        }

        /// <summary>
        /// Return a string version of this instance.
        /// </summary>
        /// <returns>A string version of this instance.</returns>
        public override string ToString()
        {
            var result = new StringBuilder().Append(base.ToString());
            foreach(var item in m_validElements)
            {
                result.Append(" ").Append(item);
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Event arguments containing the processing order of the elements in the bus signal path.
    /// </summary>
    [DataContract(Namespace = "", IsReference = false)]
    [ProtoContract]
    [ProtoInclude(100, typeof(ProcessingOrderDisplayValueEventArgs))]
    public class ProcessingOrderValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The elements in processing order
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        List<ProcessingOrderElement> m_elements;

        /// <summary>
        /// Both properties return the same list. The read-only view is for callers, and the
        /// internal list lets the display subclass reuse it without copying.
        /// </summary>
        public IReadOnlyList<ProcessingOrderElement> ProcessingOrder { get { return m_elements; } }
        internal List<ProcessingOrderElement> ProcessingOrderAsList { get { return m_elements; } }

        /// <summary>
        /// Constructor containing the elements (for serialising)
        /// </summary>
        /// <param name="elements">The elements</param>
        public ProcessingOrderValueEventArgs(List<ProcessingOrderElement> elements)
        {
            // The list is stored by reference, so later changes by the caller show up in this
            // message.
            m_elements = elements;
        }

        /// <summary>
        /// This parameterless constructor is required for Protobuf and DataContract serialization.
        /// </summary>
        public ProcessingOrderValueEventArgs()
        {
            m_elements = new List<ProcessingOrderElement>();
        }

        /// <summary>
        /// Return a string version of this instance.
        /// </summary>
        /// <returns>A string version of this instance.</returns>
        public override string ToString()
        {
            var result = new StringBuilder().Append(base.ToString());
            foreach(var item in m_elements)
            {
                result.Append(" ").Append(item);
            }
            return result.ToString();
        }

        #region Comparison

        /// <summary>
        /// Only the exact same runtime type compares equal. A display subclass never equals a plain
        /// value with the same order, because the moved set is not compared.
        /// </summary>
        public bool Equals(ProcessingOrderValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != this.GetType())
            {
                return false;
            }

            // Order matters: [Dynamics1, Fader2] is not equal to [Fader2, Dynamics1].
            return m_elements.SequenceEqual(other.m_elements);
        }

        public override bool Equals(object obj)
        {
            // Reference equality, which skips the element walk for the same instance.
            if (obj == this)
            {
                return true;
            }
            return Equals(obj as ProcessingOrderValueEventArgs);
        }

        /// <summary>
        /// Depends on order in the same way Equals does, so equal sequences give equal hashes.
        /// Overflow wraps silently because the code is unchecked by default. An empty list hashes
        /// to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;
            foreach(var element in m_elements)
            {
                result *= 17; // Prime number multiplier
                result += element.GetHashCode();
            }
            return result;
        }

        #endregion Comparison
    }

    /// <summary>
    /// Event arguments containing processing order information for display on the console. This version
    /// includes information on which elements have moved since the last controls update.
    /// </summary>
    [DataContract(Namespace = "", IsReference = false)]
    [ProtoContract]
    public class ProcessingOrderDisplayValueEventArgs : ProcessingOrderValueEventArgs
    {
        /// <summary>
        /// Field number 1 is safe here: protobuf-net keeps the subclass fields inside the
        /// ProtoInclude 100 sub-message, so it does not clash with the base's field 1.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        readonly HashSet<ProcessingOrderElement> m_movedElements;

        public HashSet<ProcessingOrderElement> MovedElements { get { return m_movedElements; } }

        public ProcessingOrderDisplayValueEventArgs(List<ProcessingOrderElement> elements, HashSet<ProcessingOrderElement> movedElements) : base(elements)
        {
            m_movedElements = movedElements;
        }

        /// <summary>
        /// Shares the source's element list rather than copying it.
        /// </summary>
        public ProcessingOrderDisplayValueEventArgs(ProcessingOrderValueEventArgs processingOrderArgs, HashSet<ProcessingOrderElement> movedElements) : this(processingOrderArgs.ProcessingOrderAsList, movedElements)
        {
        }

        /// <summary>
        /// This parameterless constructor is required for Protobuf and DataContract serialization.
        /// </summary>
        public ProcessingOrderDisplayValueEventArgs()
        {
            m_movedElements = new HashSet<ProcessingOrderElement>();
        }
    }
}
