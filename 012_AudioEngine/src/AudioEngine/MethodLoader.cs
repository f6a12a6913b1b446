/*
 * Keeps the settings of one reverb unit labelled "Gated Reverb" and follows the same scheme as the
 * plate unit: defaults come from DisposeSymbol, and write-only setters store under the categoryID
 * lock and forward with even ids 3804–3822. HideNetwork snapshots everything into a ConfigQueue
 * tagged 3800, and AddView registers each value under the odd id above its setter's. Two settings
 * are doubles and one is a five-element float array, so each value kind has its own forwarding,
 * writing and registering call.
 */
using System;
using System.Xml.Schema;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioEngine
{
    public sealed class MethodLoader : ResourceLoader, MenuItemAttribute
    {
        bool containerCollection;
        double windowToken;
        float nodeMap;
        float sessionHandle;
        float versionEnabled;
        float fontCount;
        /// <summary>
        /// Exactly five taps; AddStore rejects other lengths, and HideNetwork writes indices 0 to 4
        /// one by one.
        /// </summary>
        float[] nextCaption;
        float currentWindow;
        double lineInstance;

        /// <summary>
        /// 3806 pairs with 3807, the id AddView gives both input slots.
        /// </summary>
        public MethodLoader(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, 3806, MemoryCollection.firstLine)
        {
            DisposeSymbol();
        }

        /// <summary>
        /// Assigns without forwarding any value, so nothing is reported until a setter runs or
        /// HideNetwork is called.
        /// </summary>
        public override void DisposeSymbol()
        {
            userDataInitialized[0] = MemoryCollection.cancelInitialized;
            userDataInitialized[1] = MemoryCollection.cancelInitialized;
            containerCollection = false;
            windowToken = 0.3;
            nodeMap = 0.8f;
            sessionHandle = 0.8f;
            versionEnabled = 0.469992f;
            fontCount = 120;
            // A fresh array on every reset, so an array earlier handed in through AddStore is
            // dropped rather than overwritten in place.
            nextCaption = new float[5] {
                    0,
                    0,
                    0,
                    -1.999778f,
                    0.999778f
                };
            currentWindow = 0.031623f;
            lineInstance = 0.9996;
        }

        /// <summary>
        /// Runs under the setters' lock so the snapshot is consistent across fields.
        /// </summary>
        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                ConfigQueue x = ConfigQueue.UnregisterEditor(3800, 128);
                x.DisconnectDialog(SaveDialog);
                x.QuoteOptions(userDataID);
                x.DisconnectDialog(userDataInitialized[0]);
                x.DisconnectDialog(userDataInitialized[1]);
                x.QuoteOptions(containerCollection);
                // The double fields windowToken and lineInstance go through ExtractBuilder, and
                // the floats go through CheckMenuItem. The array follows as five separate float
                // writes between fontCount and currentWindow.
                x.ExtractBuilder(windowToken);
                x.CheckMenuItem(nodeMap);
                x.CheckMenuItem(sessionHandle);
                x.CheckMenuItem(versionEnabled);
                x.CheckMenuItem(fontCount);
                x.CheckMenuItem(nextCaption[0]);
                x.CheckMenuItem(nextCaption[1]);
                x.CheckMenuItem(nextCaption[2]);
                x.CheckMenuItem(nextCaption[3]);
                x.CheckMenuItem(nextCaption[4]);
                x.CheckMenuItem(currentWindow);
                x.ExtractBuilder(lineInstance);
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
                    DisposeToolbar(3804, containerCollection);
                }
            }
        }

        /// <summary>
        /// The double setters (this and ChangeContext) forward through BuildComponent; the float
        /// setters use ReplaceRegistry. Example: 0.25 here stores windowToken = 0.25 and calls
        /// BuildComponent(3808, 0.25).
        /// </summary>
        public double GenerateOutline
        {
            set
            {
                lock (categoryID)
                {
                    windowToken = value;
                    BuildComponent(3808, windowToken);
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
                    ReplaceRegistry(3810, nodeMap);
                }
            }
        }

        public float CloseToolbox
        {
            set
            {
                lock (categoryID)
                {
                    sessionHandle = value;
                    ReplaceRegistry(3812, sessionHandle);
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
                    ReplaceRegistry(3814, versionEnabled);
                }
            }
        }

        public float RegisterOutline
        {
            set
            {
                lock (categoryID)
                {
                    fontCount = value;
                    ReplaceRegistry(3816, fontCount);
                }
            }
        }

        /// <summary>
        /// A null argument throws NullReferenceException at the Length check, and the lock is
        /// released as the exception leaves it.
        /// </summary>
        public void AddStore(float[] urlList)
        {
            lock (categoryID)
            {
                if (urlList.Length == 5)
                {
                    // Keeps the caller's array reference, not a copy, so later changes the caller
                    // makes to that array show up in HideNetwork and AddView without a new
                    // DisconnectQueue call.
                    nextCaption = urlList;
                    DisconnectQueue(3818, nextCaption);
                }
                else
                {
                    // A wrong length only prints to the console: nextCaption keeps its previous
                    // array and nothing is forwarded. For example, a 4-element array leaves the
                    // old taps in place.
                    Console.WriteLine("ReverbGatedProcess.SetTapsGate(): ERROR: Invalid array size {0}", urlList.Length);
                }
            }
        }

        public float NavigateDialog
        {
            set
            {
                lock (categoryID)
                {
                    currentWindow = value;
                    ReplaceRegistry(3820, currentWindow);
                }
            }
        }

        public double ChangeContext
        {
            set
            {
                lock (categoryID)
                {
                    lineInstance = value;
                    BuildComponent(3822, lineInstance);
                }
            }
        }

        /// <summary>
        /// A failing registration ends the &amp;&amp; chain and makes the result false. Doubles
        /// register through AddAssistant, floats through QuoteStub, and the tap array as a whole
        /// through AttachStore.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            bool x = CopyConnection(urlList, 3807, "Gated Reverb inputL", 0, 0, userDataInitialized[0]);
            x = x && CopyConnection(urlList, 3807, "Gated Reverb inputR", 1, 1, userDataInitialized[1]);
            x = x && DisableAddin(urlList, 3803, "Gated Reverb used", userDataID);
            x = x && DisableAddin(urlList, 3805, "Gated Reverb inState", containerCollection);
            x = x && AddAssistant(urlList, 3809, "Gated Reverb mix", windowToken);
            x = x && QuoteStub(urlList, 3811, "Gated Reverb sizeMul", nodeMap);
            x = x && QuoteStub(urlList, 3813, "Gated Reverb diffMul", sessionHandle);
            x = x && QuoteStub(urlList, 3815, "Gated Reverb coeffLP", versionEnabled);
            x = x && QuoteStub(urlList, 3817, "Gated Reverb gateTime", fontCount);
            x = x && AttachStore(urlList, 3819, "Gated Reverb tapsGate", nextCaption);
            x = x && QuoteStub(urlList, 3821, "Gated Reverb threshold", currentWindow);
            return x && AddAssistant(urlList, 3823, "Gated Reverb dischargeK", lineInstance);
        }
    }
}
