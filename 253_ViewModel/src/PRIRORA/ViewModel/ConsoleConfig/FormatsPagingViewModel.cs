using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The pages of formats the path collection blocks show: the formats, pageSize to a page.
    /// Written from its callers (ConsoleConfigurationViewModel, PathCollectionBlockViewModel).
    /// </summary>
    public class FormatsPagingViewModel : UIFramework.ViewModel
    {
        private readonly FormatName[] formatNames;
        private readonly int pageSize;
        private int currentPage;

        public FormatsPagingViewModel(FormatName[] formatNames, int pageSize)
        {
            this.formatNames = formatNames;
            this.pageSize = pageSize;
        }

        public int PageCount
        {
            get { return Math.Max(1, (formatNames.Length + pageSize - 1) / pageSize); }
        }

        /// <summary>The page shown, from 0; kept within the pages.</summary>
        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                int page = Math.Max(0, Math.Min(PageCount - 1, value));
                if (page == currentPage)
                {
                    return;
                }
                currentPage = page;
                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("CurrentPageFormats");
            }
        }

        public IEnumerable<FormatName> CurrentPageFormats
        {
            get { return formatNames.Skip(currentPage * pageSize).Take(pageSize).ToArray(); }
        }
    }
}
