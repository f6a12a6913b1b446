/*
 * Builds the labels for the paging buttons of overview screens. CreatePagingButtons steps through
 * every page number in the given range and pairs each with a label from GetPageButtonContentStr,
 * which shows either the page number itself or the range of item numbers that page holds. The two
 * enums name the screen view options and the two label formats.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils
{
    public static class OverviewGuiUtils
    {
        /// <summary>
        ///     returns a Tuplelist of paging buttons and their content objects
        /// </summary>
        /// <param name="minPageNumber"></param>
        /// <param name="maxPageNumber"></param>
        /// <param name="itemsPerPage">if null: no paging range is created</param>
        /// <returns></returns>
        public static TupleList<int, string> CreatePagingButtons(int                           minPageNumber,
                                                                 int                           maxPageNumber,
                                                                 OverviewScreenPageFormat format,
                                                                 int?                          itemsPerPage = null)
        {
            var pagingButtons = new TupleList<int, string>();
            // The count is max - min + 1, so 1 to 3 gives pages 1, 2 and 3; a max one below min
            // gives an empty list, and any smaller max makes the count negative, so
            // Enumerable.Range throws ArgumentOutOfRangeException.
            foreach (var p in Enumerable.Range(minPageNumber, maxPageNumber - minPageNumber + 1))
            {
                // itemsPerPage only affects the Item format; in Page format the label is the page
                // number.
                var buttonPageNumContent = GetPageButtonContentStr(p, format, itemsPerPage);
                pagingButtons.Add(p, buttonPageNumContent);
            }

            return pagingButtons;
        }
        
        
        public static string GetPageButtonContentStr(int                           pageNum,
                                                     OverviewScreenPageFormat format,
                                                     int?                          numItemsPerPage = null)
        {
            if (format == OverviewScreenPageFormat.Item && numItemsPerPage.HasValue)
            {
                // Pages are treated as starting at 1, and the arithmetic stays int?; page 3 with
                // 10 items per page gives 21 to 30.
                var startItemNum = (pageNum - 1) * numItemsPerPage + 1;
                var endItemNum   = pageNum * numItemsPerPage;
                // The zero-width space after the hyphen lets a narrow button break the label
                // there, for example "21-" over "30".
                return startItemNum + "-\u200B" + endItemNum;
            }
            if (format == OverviewScreenPageFormat.Page)
            {
                return pageNum.ToString();
            }
            // Item format without an item count, or any other format value, gives an empty label.
            return string.Empty;
        }
        #region Enumerations  OverviewScreenViewOption - OverviewScreenPageFormat

        public enum OverviewScreenViewOptions
        {
            OverviewNoPadding,
            Inputs,
            Outputs,
            Tiles,
            RemoteTiles
        }


        public enum OverviewScreenPageFormat
        {
            Item,
            Page
        }

        #endregion
    }
}
