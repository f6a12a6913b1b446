/*
 * Builds a tile image for a value on a 0..255 scale, drawn as a percentage string. The optional
 * border is a 3-wide black pen inset from this object's CloneDevice and ExtractQueue values. The
 * finished image is handed to CloneServer. The constants 48 and 32 go both to the base constructor
 * and to each new FormAttributeStubLoader.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using USBTiles;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace USBTiles.Live
{
    public class CommandStreamStubLoader : AddinTokenStubLoader
    {
        private const int activeVariable = 48;
        private const int nextUri = 32;
        private const int captionDisposed = 255;
        private readonly Pen categoryAvailable = new Pen(Brushes.Black, 3);

        public CommandStreamStubLoader(ComponentTableStubLoader urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, CommandStreamStubLoader.activeVariable, CommandStreamStubLoader.nextUri)
        {
        }

        /// <summary>
        /// Adds the two arguments and clamps the sum to 0..255. For example, 200 + 100 = 300 gives
        /// 255, 10 + (-30) = -20 gives 0, and 100 + 20 gives 120.
        /// </summary>
        public static int OrderLine(int urlList, int cancelInitialized)
        {
            urlList = urlList + cancelInitialized;
            urlList = Math.Min(urlList, CommandStreamStubLoader.captionDisposed);
            urlList = Math.Max(urlList, 0);
            return urlList;
        }

        public void InsertMenuItem(int urlList, bool cancelInitialized)
        {
            var mapInfo = new FormAttributeStubLoader(CommandStreamStubLoader.activeVariable, CommandStreamStubLoader.nextUri);
            // Integer division truncates: 255 gives "100%", 128 gives 12800 / 255 = 50, so "50%".
            // Nothing clamps urlList here, so a value outside 0..255 prints a percentage outside
            // 0..100.
            string statusText = string.Format("{0}%", (urlList * 100 / CommandStreamStubLoader.captionDisposed));
            mapInfo.CopyBookmark();
            mapInfo.TestMethod(statusText, true, PathContextStubLoader.TextFileStubLoader.Left);
            if (cancelInitialized)
            {
                // The border starts at 1,1, and its size is this object's CloneDevice and
                // ExtractQueue values each reduced by 3.
                mapInfo.SplitStub(this.categoryAvailable, 1, 1, this.CloneDevice - 3, this.ExtractQueue - 3);
            }

            this.CloneServer(mapInfo);
        }
    }
}
