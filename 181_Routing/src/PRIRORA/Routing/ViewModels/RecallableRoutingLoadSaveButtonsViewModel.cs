using System;
using System.Windows.Input;
using PRIRORA.UIFramework.FileBrowser;

namespace PRIRORA.Routing.ViewModels
{
    /// <summary>
    /// viewmodel to bind the file paths and commands when loading or saving a file
    /// </summary>
    public class RecallableRoutingLoadSaveButtonsViewModel : LoadSaveButtonsViewModel
	{
        #region private data members

        private Func<string> getDefaultName;

        #endregion // private data members

        #region c'tor

        /// <summary>
        /// default c'tor
        /// </summary>
        /// 
        /// <param name="load">The command used to perform the load</param>
        /// <param name="save">The command used to perform a save of an existing file</param>
        /// <param name="saveas">The command used to save as a new file</param>
        /// <param name="loadWithoutExternalRoutes">The command used to perform the load without outer routes</param>
        public RecallableRoutingLoadSaveButtonsViewModel(
			ICommand load,	
			ICommand save,
			ICommand saveas,
			ICommand loadWithoutExternalRoutes = null
            ) : base(load, save, saveas, loadWithoutExternalRoutes)
        {
        }

        #endregion // c'tor

        #region public properties

        /// <summary>
        /// Provider for the suggested Save As name; it is called each time DefaultSaveAsFileName is
        /// read.
        /// </summary>
        public Func<string> GetDefaultName
        {
            get
            {
                return getDefaultName;
            }
            set
            {
                getDefaultName = value;
            }
        }

        public override string DefaultSaveAsFileName
        {
            get
            {
                // When no name provider is set, the base class default is used.
                return GetDefaultName != null
                    ? GetDefaultName()
                    : base.DefaultSaveAsFileName;
            }
        }

        #endregion // public properties

    }
}
