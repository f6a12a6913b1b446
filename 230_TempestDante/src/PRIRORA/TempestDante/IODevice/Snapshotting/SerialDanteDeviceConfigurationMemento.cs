/*
 * A device configuration memento that adds a connection address and port to the base memento.
 * Equality covers both, so comparing two snapshots shows whether a device's connection settings
 * changed.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Snapshotting
{
    public class SerialDanteDeviceConfigurationMemento : DanteDeviceConfigurationMemento, IEquatable<SerialDanteDeviceConfigurationMemento>
    {
        /// <summary>
        /// The setter asserts that it runs once; a null address counts as unset.
        /// </summary>
        public string ConnectionAddress
        {
            get { return m_connectionAddress; }
            set { 
                PriroraAssert.Assert(m_connectionAddress == null, "ConnectionAddress has already been set.");
                m_connectionAddress = value;
            }
        }

        /// <summary>
        /// The setter asserts that it runs once; a port of 0 counts as unset, so it can be
        /// replaced.
        /// </summary>
        public int ConnectionPort
        {
            get { return m_connectionPort; }
            set {
                PriroraAssert.Assert(m_connectionPort == 0, "ConnectionPort has already been set.");
                m_connectionPort = value;
            }
        }

        public bool Equals(SerialDanteDeviceConfigurationMemento other)
        {
            if (other == null)
            {
                return false;
            }

            // ConnectionAddress is compared with string.Equals, so an unset address compares
            // equal only to another unset address.
            return base.Equals(other) 
                && string.Equals(ConnectionAddress, other.ConnectionAddress)
                && ConnectionPort.Equals(other.ConnectionPort);
        }

        /// <summary>
        /// Only another SerialDanteDeviceConfigurationMemento can be equal, so a base-class memento
        /// with the same base values compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var memento = obj as SerialDanteDeviceConfigurationMemento;
            if (memento == null)
            {
                return false;
            }

            return Equals(memento);
        }

        /// <summary>
        /// Combines the same fields as Equals with XOR, so equal mementos get equal hashes; a null
        /// address contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() 
                ^ (ConnectionAddress == null ? 0 : ConnectionAddress.GetHashCode()) 
                ^ ConnectionPort.GetHashCode();
        }

        public SerialDanteDeviceConfigurationMemento() { }

        public const int CurrentVersion = 1;
        private string m_connectionAddress;
        private int m_connectionPort;
    }

}
