/*
 * Base for controls that draw on an AddinTokenStubLoader display. On disconnection it clears the
 * display and sends false to FindMenu before the base handling runs. AddAssembly picks text that
 * fits: it keeps trying the longest remaining candidate, returns the first one TestMethod accepts,
 * and removes each rejected string along with its duplicates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public abstract class WindowLoaderStubLoader : AssignerControl
    {
        protected readonly AddinTokenStubLoader propStoreMap;
        private bool optionsCollection;
        private static Func<string, string, string> childOutput;

        protected WindowLoaderStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, AddinTokenStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            propStoreMap = userDataID;
        }

        public bool InTestMode
        {
            get { return optionsCollection; }
            set { optionsCollection = value; }
        }

        protected override void ProcessDisconnection()
        {
            // The display is cleared before base disconnection handling runs.
            propStoreMap.CloneServer(null);
            propStoreMap.FindMenu(false);
            base.ProcessDisconnection();
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        protected string AddAssembly(List<string> urlList, int cancelInitialized, int parentVersion, int childUrl, int userDataID, PathContextStubLoader.TextFileStubLoader categoryID = PathContextStubLoader.TextFileStubLoader.parentVersion,
            bool keywordsCount = true)
        {
            if (urlList != null)
            {
                var alignment = new FormAttributeStubLoader(propStoreMap.CloneDevice, propStoreMap.ExtractQueue);
                while (urlList.Count > 0)
                {
                    var editor = new PageEditorStubLoader();
                    // The delegate is created once and cached in the static field for later calls.
                    if (childOutput == null)
                    {
                        childOutput = ProcessForm;
                    }
                    // Aggregate keeps the longer string, and the later one on a tie. "Level",
                    // "Lvl", "Volume" yields "Volume", and "Gain", "Mute" yields "Mute".
                    editor.urlList = urlList.Aggregate("", childOutput);

                    // The last flag is true only when a single candidate is left.
                    if (editor.urlList != null && alignment.TestMethod(editor.urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, keywordsCount, StringAlignment.Center, StringAlignment.Center, urlList.Count == 1))
                    {
                        return editor.urlList;
                    }
                    // Removes every copy of the rejected text from the caller's list in place. The
                    // loop ends when the list is empty, and null is then returned.
                    urlList.RemoveAll(editor.TestStream);
                }
            }
            return null;
        }

        private static string ProcessForm(string urlList, string cancelInitialized)
        {
            if (urlList.Length > cancelInitialized.Length)
            {
                return urlList;
            }
            return cancelInitialized;
        }

        private class PageEditorStubLoader
        {
            public string urlList;

            public bool TestStream(string urlList)
            {
                return urlList == this.urlList;
            }

            public PageEditorStubLoader()
            {
            }
        }
    }
}
