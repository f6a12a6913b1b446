namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// The recorder of a host: it is known by its host's name.
    /// </summary>
    public class RecorderViewModel : UIFramework.ViewModel
    {
        public RecorderViewModel(IHostsRecorder host)
        {
            Host = host;
        }

        public IHostsRecorder Host { get; private set; }

        public NameViewModel Name => Host?.Name;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    Host = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
