/*
 * Holds eight float settings behind properties, and DisableGroup puts them all back to fixed
 * defaults. The constructor calls DisableGroup, so a new instance already has those defaults
 * rather than all zeros. Nothing here validates or combines the values.
 */
namespace AudioEngine
{
    internal class DiskCollection
    {
        /// <summary>
        /// Each backing field is exposed under a different property name: ShowActivator/_offset,
        /// ResolvePartition/_scale, ShowAssembly/_runtimeMultiplier, OrderDialog/_runtimeOffset,
        /// ViewPath/_differenceMultiplier, CloseFile/_differenceOffset, UpdateBitmap/_vccMultiplier
        /// and DeleteMemory/_vccOffset.
        /// </summary>
        private float _offset;
        private float _scale;
        private float _runtimeMultiplier;
        private float _runtimeOffset;
        private float _differenceMultiplier;
        private float _differenceOffset;
        private float _vccMultiplier;
        private float _vccOffset;

        public DiskCollection()
        {
            DisableGroup();
        }

        public float ShowActivator
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public float ResolvePartition
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public float ShowAssembly
        {
            get { return _runtimeMultiplier; }
            set { _runtimeMultiplier = value; }
        }

        public float OrderDialog
        {
            get { return _runtimeOffset; }
            set { _runtimeOffset = value; }
        }

        public float ViewPath
        {
            get { return _differenceMultiplier; }
            set { _differenceMultiplier = value; }
        }

        public float CloseFile
        {
            get { return _differenceOffset; }
            set { _differenceOffset = value; }
        }

        public float UpdateBitmap
        {
            get { return _vccMultiplier; }
            set { _vccMultiplier = value; }
        }

        public float DeleteMemory
        {
            get { return _vccOffset; }
            set { _vccOffset = value; }
        }

        /// <summary>
        /// Resets through the property setters, so _scale becomes 1.01, both runtime values become
        /// 0.5 and every other field becomes 0.
        /// </summary>
        public void DisableGroup()
        {
            ShowActivator = 0.0f;
            ResolvePartition = 1.01f;
            ShowAssembly = 0.5f;
            OrderDialog = 0.5f;
            ViewPath = 0.0f;
            CloseFile = 0.0f;
            UpdateBitmap = 0.0f;
            DeleteMemory = 0.0f;
        }
    }
}
