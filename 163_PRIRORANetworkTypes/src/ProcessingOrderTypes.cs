/*
 * Defines the event payloads for a processing order: the prepare args list the elements that are
 * valid, the value args carry an ordered list of elements, and the display variant adds a set of
 * elements marked as moved. Each Clone copies its list, and the value args compare and hash by
 * element sequence. The display variant is reached in protobuf-net through include tag 100 on the
 * value args.
 */
using ProtoBuf;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	[ProtoContract]
	public class ProcessingOrderPrepareEventArgs : PrepareEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private List<ProcessingOrderElement> m_validElements = new List<ProcessingOrderElement>();

		/// <summary>
		/// Note that objects of this class will be deserialized during initial interrogation when there
		/// is no instance or object
		/// </summary>
		public ProcessingOrderPrepareEventArgs()
			: base()
		{
		}

		public List<ProcessingOrderElement> ValidElements
		{
			get { return m_validElements; }
			set { m_validElements = value; }
		}

		public override object Clone()
		{
			ProcessingOrderPrepareEventArgs clone = (ProcessingOrderPrepareEventArgs)base.Clone();
			// The elements are enum values, so copying the list gives a fully independent copy.
			clone.m_validElements = new List<ProcessingOrderElement>(m_validElements);
			return clone;
		}

		public override string ToString()
		{
			var sb = new StringBuilder().Append(base.ToString());

			// Appends each element name after a space, for example the base text followed by "
			// AllPass Fader2".
			foreach (ProcessingOrderElement elem in m_validElements)
				sb.Append(" ").Append(elem);

			return sb.ToString();
		}
	}

	[ProtoContract]
	[DataContract]
	[ProtoInclude(100, typeof(ProcessingOrderDisplayValueEventArgs))]
	public class ProcessingOrderValueEventArgs : ValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		private List<ProcessingOrderElement> m_elements;

		public ProcessingOrderValueEventArgs(IEnumerable<ProcessingOrderElement> elements)
		{
			m_elements = new List<ProcessingOrderElement>(elements);
		}

		public ProcessingOrderValueEventArgs()
		{
			m_elements = new List<ProcessingOrderElement>();
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<ProcessingOrderElement> ProcessingOrder
		{
			get
			{
				// The wrapper stops the caller from changing the order but is not a snapshot,
				// since it views the internal list directly.
				return m_elements.AsReadOnly();
			}
		}

		public override object Clone()
		{
			var clone = (ProcessingOrderValueEventArgs)base.Clone();
			clone.m_elements = new List<ProcessingOrderElement>(m_elements);
			return clone;
		}

		public override string ToString()
		{
			var sb = new StringBuilder().Append(base.ToString());

			foreach (ProcessingOrderElement elem in m_elements)
				sb.Append(" ").Append(elem);

			return sb.ToString();
		}

		public bool Equals(ProcessingOrderValueEventArgs other)
		{
			if (other == null) return false;
			// The runtime types must match exactly, so a display args instance never equals a
			// plain value args with the same order; moved elements are not compared.
			if (other.GetType() != this.GetType()) return false;

			return this.m_elements.SequenceEqual(other.m_elements);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this))
				return true;
			return this.Equals(obj as ProcessingOrderValueEventArgs);
		}

		public override int GetHashCode()
		{
			// With element hash codes 2 then 5: 0*17+2 = 2, then 2*17+5 = 39, so the same elements
			// in another order hash differently, matching the order-sensitive Equals.
			int unchecked_hashcode = 0;
			foreach (ProcessingOrderElement elem in m_elements)
			{
				unchecked_hashcode *= 17; // better than additive in case of overlapping codes
				unchecked_hashcode += elem.GetHashCode();
			}
			return unchecked_hashcode;
		}

	}

	[ProtoContract]
	[DataContract]
	public class ProcessingOrderDisplayValueEventArgs : ProcessingOrderValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		private readonly HashSet<ProcessingOrderElement> m_movedElements;

		public ProcessingOrderDisplayValueEventArgs(IEnumerable<ProcessingOrderElement> elements, IEnumerable<ProcessingOrderElement> movedElements)
			: base(elements)
		{
			// Duplicate moved elements collapse into one entry because the set keeps each element
			// once.
			m_movedElements = new HashSet<ProcessingOrderElement>(movedElements);
		}

		public ProcessingOrderDisplayValueEventArgs()
			: base()
		{
			m_movedElements = new HashSet<ProcessingOrderElement>();
		}

		public HashSet<ProcessingOrderElement> MovedElements
		{
			get { return new HashSet<ProcessingOrderElement>(m_movedElements); } // Protect it from modification by recipient of event - otherwise a simple by reference list would be enough
		}
	}
}
