using System;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;


namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Represents the configuration for a card, including its index and port configurations.
	/// </summary>
	[DataContract]
	public class CardConfiguration : IEquatable<CardConfiguration>
	{
		/// <summary>
		/// Creates a new CardConfiguration object.
		/// </summary>
		/// <param name="index">Index of the card.</param>
		/// <param name="name">Name of the card.</param>
		/// <param name="portConfigurations">Configurations of its ports.</param>
		public CardConfiguration(int index, string name, PortConfiguration[] portConfigurations)
		{
			m_index = index;
			m_portConfigurations = portConfigurations;
			m_name = name;
		}

		/// <summary>
		/// Index of the card.
		/// </summary>
		public int Index
		{
			get { return m_index; }
		}

		/// <summary>
		/// Name of the card.
		/// </summary>
		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Configurations of its ports.
		/// </summary>
		public PortConfiguration[] PortConfigurations
		{
			// Returns deep clones, so callers cannot change the stored port configurations through
			// this array.
			get { return m_portConfigurations.DeepClones().ToArray(); }
		}

		public bool Equals(CardConfiguration other)
		{
			if (other == null)
			{
				return false;
			}

			// References are exactly the same - quick exit.
			if (ReferenceEquals(this, other))
				return true;

			// First check index and name
			if (!Index.Equals(other.Index) || !Name.Equals(other.Name, StringComparison.Ordinal))
			{
				return false;
			}

			// Reading other.PortConfigurations builds a cloned array, so the comparison runs
			// against copies.
			var pcfgs = other.PortConfigurations;

			// Check number of ports in each configuration
			if (!m_portConfigurations.Length.Equals(pcfgs.Length))
			{
				return false;
			}

			// Check each port configuration
			if (m_portConfigurations.Zip(pcfgs,
			                             (myPort, otherPort) => new { myPort, otherPort }).Any(pair => !pair.myPort.Equals(pair.otherPort)))
			{
				return false;
			}

			return true;
		}

		public override bool Equals(object obj)
		{
			var other = obj as CardConfiguration;
			if (other == null)
			{
				return false;
			}

			return Equals(other);
		}

		// Classes that define equality should always also implement GetHashCode in order 
		// to function correctly when used in hashtables or related situations.
		public override int GetHashCode()
		{
			// Name must not be null here or GetHashCode throws; Equals makes the same assumption.
			var hasName = Name.GetHashCode();
			var hashCode = hasName ^ Index.GetHashCode();

			// XOR ignores port order, which is consistent with Equals since equal objects still
			// hash alike.
			return PortConfigurations.Aggregate(hashCode, (current, p) => current ^ p.GetHashCode());
		}

		/// <summary>
		/// The DataMember names fix the serialised element names independently of the field names.
		/// </summary>
		[DataMember(Name = "Index")]
		private int m_index;

		[DataMember(Name = "Name")]
		private readonly string m_name;

		[DataMember(Name = "Ports")]
		private readonly PortConfiguration[] m_portConfigurations;
	}
}
