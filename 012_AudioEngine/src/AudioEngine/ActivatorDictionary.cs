/*
 * Keeps the settings of one reverb unit whose editor labels read "Plate Reverb": eight floats, an
 * on/off flag and two input slots. The constructor loads the defaults through DisposeSymbol. Each
 * write-only property stores its value under the categoryID lock and forwards it with an even id
 * from 4004 to 4022. HideNetwork packs the whole state into one ConfigQueue tagged 4000 and hands
 * it to the BuilderOptions. AddView registers every value with an EditorConverter under the odd id
 * one above its setter's id.
 */
using System.Xml.Schema;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioEngine
{
    public sealed class ActivatorDictionary : ResourceLoader, MenuItemAttribute
    {
        /// <summary>
        /// The "inState" flag: FindToolbar reports it with id 4004, AddView registers it as 4005,
        /// and HideNetwork writes it right after userDataID.
        /// </summary>
        bool containerCollection;
        float windowToken;
        float rootFilter;
        float nodeMap;
        float nameDisposed;
        float windowCache;
        float filter;
        float lastHandler;
        float versionEnabled;

        /// <summary>
        /// The 4006 passed to the base is one below 4007, the id AddView uses for both inputs,
        /// which keeps the even/odd pairing used by every other parameter.
        /// </summary>
        public ActivatorDictionary(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, 4006, MemoryCollection.propStoreDisposed)
        {
            DisposeSymbol();
        }

        /// <summary>
        /// Restores defaults by plain assignment and makes no DisposeToolbar or ReplaceRegistry
        /// calls, so only the stored values change. The constructor relies on it to give every
        /// field a starting value before any setter runs.
        /// </summary>
        public override void DisposeSymbol()
        {
            userDataInitialized[0] = MemoryCollection.cancelInitialized;
            userDataInitialized[1] = MemoryCollection.cancelInitialized;
            containerCollection = false;
            windowToken = 0.3f;
            rootFilter = 0.5f;
            nodeMap = 1;
            nameDisposed = 1732;
            windowCache = 0.8f;
            filter = 0;
            lastHandler = 0;
            versionEnabled = 0.469992f;
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            // This is the same lock every setter takes, so the snapshot below never mixes values
            // from before and after a property write on another thread.
            lock (categoryID)
            {
                // Each field is written once, in a fixed sequence: bools through QuoteOptions and
                // floats through CheckMenuItem. A new parameter needs a line here as well as a
                // setter and an AddView entry.
                ConfigQueue x = ConfigQueue.UnregisterEditor(4000, 128);
                x.DisconnectDialog(SaveDialog);
                x.QuoteOptions(userDataID);
                x.DisconnectDialog(userDataInitialized[0]);
                x.DisconnectDialog(userDataInitialized[1]);
                x.QuoteOptions(containerCollection);
                x.CheckMenuItem(windowToken);
                x.CheckMenuItem(rootFilter);
                x.CheckMenuItem(nodeMap);
                x.CheckMenuItem(nameDisposed);
                x.CheckMenuItem(windowCache);
                x.CheckMenuItem(filter);
                x.CheckMenuItem(lastHandler);
                x.CheckMenuItem(versionEnabled);
                urlList.DeleteToolbox(x, false);
            }
        }

        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    containerCollection = value;
                    DisposeToolbar(4004, containerCollection);
                }
            }
        }

        /// <summary>
        /// Example: setting 0.5 stores windowToken = 0.5 and calls ReplaceRegistry(4008, 0.5),
        /// while AddView lists the same field as "mix" under 4009.
        /// </summary>
        public float GenerateOutline
        {
            set
            {
                lock (categoryID)
                {
                    windowToken = value;
                    ReplaceRegistry(4008, windowToken);
                }
            }
        }

        public float UnregisterActivator
        {
            set
            {
                lock (categoryID)
                {
                    rootFilter = value;
                    ReplaceRegistry(4010, rootFilter);
                }
            }
        }

        public float ClearBookmark
        {
            set
            {
                lock (categoryID)
                {
                    nodeMap = value;
                    ReplaceRegistry(4012, nodeMap);
                }
            }
        }

        public float LoadDatabase
        {
            set
            {
                lock (categoryID)
                {
                    nameDisposed = value;
                    ReplaceRegistry(4014, nameDisposed);
                }
            }
        }

        public float ShowXmlFile
        {
            set
            {
                lock (categoryID)
                {
                    windowCache = value;
                    ReplaceRegistry(4016, windowCache);
                }
            }
        }

        public float PublishAspect
        {
            set
            {
                lock (categoryID)
                {
                    filter = value;
                    ReplaceRegistry(4018, filter);
                }
            }
        }

        public float CheckIcon
        {
            set
            {
                lock (categoryID)
                {
                    lastHandler = value;
                    ReplaceRegistry(4020, lastHandler);
                }
            }
        }

        public float BatchBuildQueue
        {
            set
            {
                lock (categoryID)
                {
                    versionEnabled = value;
                    ReplaceRegistry(4022, versionEnabled);
                }
            }
        }

        /// <summary>
        /// The registrations are chained with &amp;&amp;, so the first call that returns false
        /// skips the rest and makes the result false. Both inputs share id 4007 and differ only by
        /// label and by the 0/1 index pair.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            bool x = CopyConnection(urlList, 4007, "Plate Reverb inputL", 0, 0, userDataInitialized[0]);
            x = x && CopyConnection(urlList, 4007, "Plate Reverb inputR", 1, 1, userDataInitialized[1]);
            x = x && DisableAddin(urlList, 4003, "Plate Reverb used", userDataID);
            x = x && DisableAddin(urlList, 4005, "Plate Reverb inState", containerCollection);
            x = x && QuoteStub(urlList, 4009, "Plate Reverb mix", windowToken);
            x = x && QuoteStub(urlList, 4011, "Plate Reverb erMix", rootFilter);
            x = x && QuoteStub(urlList, 4013, "Plate Reverb sizeMul", nodeMap);
            x = x && QuoteStub(urlList, 4015, "Plate Reverb decay", nameDisposed);
            x = x && QuoteStub(urlList, 4017, "Plate Reverb diffusion", windowCache);
            x = x && QuoteStub(urlList, 4019, "Plate Reverb low damp", filter);
            x = x && QuoteStub(urlList, 4021, "Plate Reverb high damp", lastHandler);
            return x && QuoteStub(urlList, 4023, "Plate Reverb coeffLP", versionEnabled);
        }
    }
}
