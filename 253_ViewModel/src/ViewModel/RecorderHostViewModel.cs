/*
 * Host view model that owns a name and a recorder as child view models and exposes both through
 * IHostsRecorder. The constructor creates both children, passes itself to the recorder as its host
 * and shows the given host name. Disposal drops the name reference, after which ToString falls
 * back to the base text.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    /// <seealso cref="PRIRORA.UIFramework.Assigner.ContainerViewModel" />
    /// <seealso cref="PRIRORA.UIFramework.Assigner.ILoadsInAssignerScope" />
    class RecorderHostViewModel : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        private NameViewModel name;
        private RecorderViewModel recorder;


        public RecorderHostViewModel(string hostName)
        {
            // Registering both objects as children ties them to this container. The recorder is
            // created after the name and receives this host, so it can reach the name through
            // IHostsRecorder.
            AddChildren(name = new NameViewModel(), Recorder = new RecorderViewModel(this));
            name.Display(hostName);

        }

        public RecorderViewModel Recorder
        {
            get => recorder;
            private set => recorder = value;
        }

        NameViewModel IHostsRecorder.Name => name;

        public void LoadInScope(AssignerScope assignerScope) { }

        #region Object overrides

        public override string ToString()
        {
            // name is null after disposal, and the type pattern fails on null, so that case
            // returns the base text.
            if (!(name is NameViewModel nameVM))
                return base.ToString();

            return $"{nameVM} Recorder host";
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The finally block makes sure the base class still disposes even if clearing the field
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    name = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
