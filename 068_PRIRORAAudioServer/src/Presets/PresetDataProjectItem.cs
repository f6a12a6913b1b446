/*
 * Adapts a PresetProjectMementoCache to IProjectItem. Project save and load go through the cache's
 * GetMemento and SetMemento, and the version numbers come from the feature provider's versioning
 * object. A dirty flag is raised by the cache's AppDataChanged event and lowered only by
 * ClearUnsavedDataFlag.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.Interfaces;

namespace PRIRORA.AudioServer.Presets
{
    public class PresetDataProjectItem : IProjectItem
    {
        public PresetDataProjectItem(
            PresetProjectMementoCache mementoCache,
            IProvidesPresetsFeatures featureProvider,
            string name)
        {
            m_mementoCache = mementoCache;
            // The flag stays true after every AppDataChanged raise until ClearUnsavedDataFlag is
            // called; Save reports it but does not reset it.
            m_mementoCache.AppDataChanged += (sender, args) => { m_unsavedData = true; };
            m_versioning = featureProvider.Versioning;
            m_name = name;
        }

        public string Name()
        {
            return m_name;
        }

        public string FileName()
        {
            return m_name;
        }

        public int DataMajorVersion()
        {
            return m_versioning.CurrentMajorVersion;
        }

        public int DataMinorVersion()
        {
            return m_versioning.CurrentMinorVersion;
        }

        public bool UnsavedData()
        {
            return m_unsavedData;
        }

        public void ClearUnsavedDataFlag()
        {
            m_unsavedData = false;
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            // GetMemento throws InvalidOperationException when the cache's memento fails
            // validation, so Save propagates that exception instead of producing an item memento.
            itemMemento = new ProjectItemMemento(
                m_mementoCache.GetMemento(),
                Name(),
                FileName(),
                DataMajorVersion(),
                DataMinorVersion(),
                UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            m_mementoCache.SetMemento(itemMemento.Memento);
        }

        public void WaitForLoadCompletion()
        {
        }

        public void Clear()
        {
            m_mementoCache.ClearMemento();
        }

        public void SafeShutdown()
        {
        }

        public void WaitForSafeShutdownCompletion()
        {
        }

        /// <summary>
        /// Accepts any major version up to the current one: with a current major of 3, data of
        /// version 2 or 3 passes and version 4 is rejected.
        /// </summary>
        public bool CheckValidDataVersion(int dataMajorVer)
        {
            return dataMajorVer <= DataMajorVersion();
        }

        private readonly string m_name;
        private readonly PresetProjectMementoCache m_mementoCache;
        private readonly PresetMetadataVersioning m_versioning;
        private bool m_unsavedData;
    }
}
