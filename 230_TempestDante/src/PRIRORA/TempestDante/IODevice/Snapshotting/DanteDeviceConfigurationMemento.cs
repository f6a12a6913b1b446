/*
 * Base for versioned configuration mementos whose equality and hash code depend only on
 * DataVersion. As a result, mementos of different subclasses with the same version compare equal.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Snapshotting
{
    public abstract class DanteDeviceConfigurationMemento : IEquatable<DanteDeviceConfigurationMemento>
    {
        private int m_dataVersion;

        protected DanteDeviceConfigurationMemento()
        {
        }

        public int DataVersion
        {
            get { return m_dataVersion; }
            set
            {
                // Only a zero version may be replaced. Setting 3 and then 5 trips the assertion,
                // while setting 0 and then 5 does not.
                PriroraAssert.Assert(m_dataVersion == 0, "DataVersion has already been set.");
                m_dataVersion = value;
            }
        }

        public bool Equals(DanteDeviceConfigurationMemento other)
        {
            if (other == null)
                return false;

            return DataVersion.Equals(other.DataVersion);
        }

        public override bool Equals(object obj)
        {
            var memento = obj as DanteDeviceConfigurationMemento;
            if (memento == null)
                return false;

            return Equals(memento);
        }

        public override int GetHashCode()
        {
            return DataVersion.GetHashCode();
        }
    }
}
