/*
 * Implements one hall-reverb unit whose message ids are not fixed in the class but passed in by
 * subclasses. The abstract base stores a queue id, an early-reflection type and seventeen id
 * pairs. Each write-only setter stores its value under the categoryID lock and forwards it with
 * the second id of its pair. AddView registers each value under the first id, and HideNetwork
 * writes all fields into one ConfigQueue tagged with the queue id. Four subclasses differ only in
 * id block (6100, 5900, 3900, 5700) and default early-reflection type.
 */
using System.Xml.Schema;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioEngine
{
    public abstract class NetworkSet : ResourceLoader, MenuItemAttribute
    {
        /// <summary>
        /// The ConfigQueue id HideNetwork uses (6100 for ImageEditor). It is set from childUrl
        /// because a constructor parameter named uriToken hides this field.
        /// </summary>
        readonly int uriToken;

        /// <summary>
        /// One parameter's id pair: urlList is the id AddView registers with, and cancelInitialized
        /// is the id its setter forwards with.
        /// </summary>
        protected struct ServerAttribute
        {
            public int urlList; public int cancelInitialized;
            public ServerAttribute(int urlList, int cancelInitialized)
            {
                this.urlList = urlList; this.cancelInitialized = cancelInitialized;
            }
        }

        /// <summary>
        /// One pair per parameter, filled in constructor-argument order. For syncObjectAvailable
        /// ("used") only urlList is read, and optionsPosition's cancelInitialized goes to the base
        /// constructor instead of a setter.
        /// </summary>
        readonly ServerAttribute syncObjectAvailable;
        readonly ServerAttribute variableDisposed;
        readonly ServerAttribute optionsPosition;
        readonly ServerAttribute currentNode;
        readonly ServerAttribute managerCache;
        readonly ServerAttribute activeHandler;
        readonly ServerAttribute lockDisposed;
        readonly ServerAttribute activeOutput;
        readonly ServerAttribute logCollection;
        readonly ServerAttribute filterEnabled;
        readonly ServerAttribute messageCount;
        readonly ServerAttribute currentLog;
        readonly ServerAttribute previousCategory;
        readonly ServerAttribute variablePosition;
        readonly ServerAttribute messageCollection;
        readonly ServerAttribute nameList;
        readonly ServerAttribute filterLength;

        /// <summary>
        /// Working values behind the setters, with types matching the forwarding call each one
        /// uses: bool, double, uint, int and float.
        /// </summary>
        bool containerCollection;
        double windowToken;
        uint cancelInstance;
        double dataCache;
        int lineMap;
        float childQuery;
        float childLock;
        float variableHeader;
        float nodeCache;
        float nodeMap;
        float nameDisposed;
        float pathHeader;
        float generatorSet;
        float nextUrl;
        float generatorPosition;
        /// <summary>
        /// The subclass's early-reflection type as an int, kept so DisposeSymbol can restore it.
        /// </summary>
        readonly int wrapperList;

        /// <summary>
        /// Several parameter names (userDataID, categoryID, containerCollection,
        /// userDataInitialized, uriToken) match member names. Inside this body they refer to the
        /// ServerAttribute arguments, not to the fields.
        /// </summary>
        protected NetworkSet(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl, 
            ServerAttribute userDataID, ServerAttribute categoryID, ServerAttribute keywordsCount, 
            ServerAttribute queryCache, ServerAttribute containerCollection, ServerAttribute categoryEnabled, 
            ServerAttribute lineList, ServerAttribute namesLength, ServerAttribute userDataInitialized, 
            ServerAttribute variableCollection, ServerAttribute userDataCollection, ServerAttribute rootValues, 
            ServerAttribute keywordsPosition, ServerAttribute rootWindow, ServerAttribute filterInitialized, 
            ServerAttribute uriToken, ServerAttribute handlerCollection, NetworkTypes.ReverbHallERType wrapperLength=NetworkTypes.ReverbHallERType.erModerate)
            : base(urlList, cancelInitialized, keywordsCount.cancelInitialized, parentVersion)
        {
            // The this. qualifier is needed here: without it the assignment would target the
            // uriToken parameter.
            this.uriToken = childUrl;
            syncObjectAvailable = userDataID;
            variableDisposed = categoryID;
            optionsPosition = keywordsCount;
            currentNode = queryCache;
            // The fifth argument becomes the preDelay pair. Subclasses pass it out of sequence,
            // for example (6137, 6136) in ImageEditor, between (6107, 6106) and (6111, 6110) in
            // the argument list.
            managerCache = containerCollection;
            activeHandler = categoryEnabled;
            lockDisposed = lineList;
            activeOutput = namesLength;
            logCollection = userDataInitialized;
            filterEnabled = variableCollection;
            messageCount = userDataCollection;
            currentLog = rootValues;
            previousCategory = keywordsPosition;
            variablePosition = rootWindow;
            messageCollection = filterInitialized;
            nameList = uriToken;
            filterLength = handlerCollection;
            // Must run before DisposeSymbol below, which copies wrapperList into lineMap.
            wrapperList = (int)wrapperLength;
            DisposeSymbol();
        }

        /// <summary>
        /// Sealed, so every subclass resets the same way. pathHeader, generatorSet, nextUrl and
        /// generatorPosition are not assigned here: they stay 0 after construction and keep any set
        /// value across a reset.
        /// </summary>
        public override sealed void DisposeSymbol()
        {
            userDataInitialized[0] = MemoryCollection.cancelInitialized;
            userDataInitialized[1] = MemoryCollection.cancelInitialized;
            containerCollection = false;
            windowToken = 0.3;
            cancelInstance = 0;
            dataCache = 0.5;
            // Returns the erType to the subclass default, for example erWide as an int for
            // ImageEditor and erLarge for PathResolver.
            lineMap = wrapperList;
            childQuery = 1;
            childLock = 1.000001f;
            variableHeader = 1;
            nodeCache = 1;
            nodeMap = 1;
            nameDisposed = 1732;
        }

        /// <summary>
        /// Runs under the same lock as the setters, so the snapshot never interleaves with a
        /// property write.
        /// </summary>
        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                // Tagged with the subclass queue id (6100, 5900, 3900 or 5700), followed by one
                // write per field.
                ConfigQueue x = ConfigQueue.UnregisterEditor(uriToken, 128);
                x.DisconnectDialog(SaveDialog);
                x.QuoteOptions(userDataID);
                x.DisconnectDialog(userDataInitialized[0]);
                x.DisconnectDialog(userDataInitialized[1]);
                x.QuoteOptions(containerCollection);
                // Write order here is mix, erMix, preDelay, erType, unlike AddView, which lists
                // preDelay before erMix. Writers are chosen by type: ExtractBuilder for doubles,
                // RebuildImage for the uint, DisconnectDialog for the int and CheckMenuItem for
                // floats.
                x.ExtractBuilder(windowToken);
                x.ExtractBuilder(dataCache);
                x.RebuildImage(cancelInstance);
                x.DisconnectDialog(lineMap);
                x.CheckMenuItem(childQuery);
                x.CheckMenuItem(childLock);
                x.CheckMenuItem(variableHeader);
                x.CheckMenuItem(nodeCache);
                x.CheckMenuItem(nodeMap);
                x.CheckMenuItem(nameDisposed);
                x.CheckMenuItem(pathHeader);
                x.CheckMenuItem(generatorSet);
                x.CheckMenuItem(nextUrl);
                x.CheckMenuItem(generatorPosition);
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
                    // Every setter forwards with the cancelInitialized half of its pair. For
                    // ImageEditor this flag goes out as 6104, and AddView registers the same flag
                    // as 6105.
                    DisposeToolbar(variableDisposed.cancelInitialized, containerCollection);
                }
            }
        }

        public double GenerateOutline
        {
            set
            {
                lock (categoryID)
                {
                    windowToken = value;
                    BuildComponent(currentNode.cancelInitialized, windowToken);
                }
            }
        }

        public uint DisposePath
        {
            set
            {
                lock (categoryID)
                {
                    cancelInstance = value;
                    // The uint preDelay is forwarded through DisableCommand. For ImageEditor,
                    // setting 20 calls DisableCommand(6136, 20).
                    DisableCommand(managerCache.cancelInitialized, cancelInstance);
                }
            }
        }

        public double PrintPath
        {
            set
            {
                lock (categoryID)
                {
                    dataCache = value;
                    BuildComponent(activeHandler.cancelInitialized, dataCache);
                }
            }
        }

        public int LoadOutline
        {
            set
            {
                lock (categoryID)
                {
                    lineMap = value;
                    // The int erType is forwarded through OrderDisk, and a later DisposeSymbol
                    // sets it back to wrapperList.
                    OrderDisk(lockDisposed.cancelInitialized, lineMap);
                }
            }
        }

        public float FreeDockingPane
        {
            set
            {
                lock (categoryID)
                {
                    childQuery = value;
                    ReplaceRegistry(activeOutput.cancelInitialized, childQuery);
                }
            }
        }

        public float CloneSelection
        {
            set
            {
                lock (categoryID)
                {
                    childLock = value;
                    ReplaceRegistry(logCollection.cancelInitialized, childLock);
                }
            }
        }

        public float AllocateForm
        {
            set
            {
                lock (categoryID)
                {
                    variableHeader = value;
                    ReplaceRegistry(filterEnabled.cancelInitialized, variableHeader);
                }
            }
        }

        public float SelectVector
        {
            set
            {
                lock (categoryID)
                {
                    nodeCache = value;
                    ReplaceRegistry(messageCount.cancelInitialized, nodeCache);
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
                    ReplaceRegistry(currentLog.cancelInitialized, nodeMap);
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
                    ReplaceRegistry(previousCategory.cancelInitialized, nameDisposed);
                }
            }
        }

        public float FindProject
        {
            set
            {
                lock (categoryID)
                {
                    pathHeader = value;
                    ReplaceRegistry(variablePosition.cancelInitialized, pathHeader);
                }
            }
        }

        public float QuoteCommand
        {
            set
            {
                lock (categoryID)
                {
                    generatorSet = value;
                    ReplaceRegistry(messageCollection.cancelInitialized, generatorSet);
                }
            }
        }

        public float OrderPackage
        {
            set
            {
                lock (categoryID)
                {
                    nextUrl = value;
                    ReplaceRegistry(nameList.cancelInitialized, nextUrl);
                }
            }
        }

        public float DisposeAction
        {
            set
            {
                lock (categoryID)
                {
                    generatorPosition = value;
                    ReplaceRegistry(filterLength.cancelInitialized, generatorPosition);
                }
            }
        }

        /// <summary>
        /// Every registration uses the urlList half of a pair. Each type has its own call:
        /// DisableAddin for bools, AddAssistant for doubles, QuoteAspect for the uint, CopyFunction
        /// for the int and QuoteStub for floats. Unlike the plate and gated units, this one ends
        /// with return x, but the &amp;&amp; chain still stops at the first failure.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            bool x = CopyConnection(urlList, optionsPosition.urlList, "Hall Reverb inputL", 0, 0, userDataInitialized[0]);
            x = x && CopyConnection(urlList, optionsPosition.urlList, "Hall Reverb inputR", 1, 1, userDataInitialized[1]);
            x = x && DisableAddin(urlList, syncObjectAvailable.urlList, "Hall Reverb used", userDataID);
            x = x && DisableAddin(urlList, variableDisposed.urlList, "Hall Reverb inState", containerCollection);
            x = x && AddAssistant(urlList, currentNode.urlList, "Hall Reverb mix", windowToken);
            // preDelay registers with managerCache, the fifth constructor pair, so ImageEditor
            // uses 6137 here.
            x = x && QuoteAspect(urlList, managerCache.urlList, "Hall Reverb preDelay", cancelInstance);
            x = x && AddAssistant(urlList, activeHandler.urlList, "Hall Reverb erMix", dataCache);
            x = x && CopyFunction(urlList, lockDisposed.urlList, "Hall Reverb erType", lineMap);
            x = x && QuoteStub(urlList, activeOutput.urlList, "Hall Reverb erSize", childQuery);
            x = x && QuoteStub(urlList, logCollection.urlList, "Hall Reverb erDensity", childLock);
            x = x && QuoteStub(urlList, filterEnabled.urlList, "Hall Reverb erLength", variableHeader);
            x = x && QuoteStub(urlList, messageCount.urlList, "Hall Reverb erCurve", nodeCache);
            x = x && QuoteStub(urlList, currentLog.urlList, "Hall Reverb sizeMul", nodeMap);
            x = x && QuoteStub(urlList, previousCategory.urlList, "Hall Reverb decay", nameDisposed);
            x = x && QuoteStub(urlList, variablePosition.urlList, "Hall Reverb ER low damp", pathHeader);
            x = x && QuoteStub(urlList, messageCollection.urlList, "Hall Reverb ER high damp", generatorSet);
            x = x && QuoteStub(urlList, nameList.urlList, "Hall Reverb verb low damp", nextUrl);
            x = x && QuoteStub(urlList, filterLength.urlList, "Hall Reverb verb high damp", generatorPosition);
            return x;
        }
    }
    
    /// <summary>
    /// Hall-reverb variant with ids from 6100 and wide early reflections by default.
    /// </summary>
    public class ImageEditor: NetworkSet
    {
        /// <summary>
        /// Example for this block: HideNetwork uses 6100, the base gets 6106 from the third pair,
        /// AddView lists both inputs as 6107, "used" as 6103 and "inState" as 6105, and the
        /// FindToolbar setter forwards with 6104.
        /// </summary>
        public ImageEditor(BuilderOptions urlList, int cancelInitialized) 
            : base(urlList, cancelInitialized, MemoryCollection.urlCollection, 6100, 
            new ServerAttribute(6103, 6102), new ServerAttribute(6105, 6104), new ServerAttribute(6107, 6106), 
            new ServerAttribute(6111, 6110), new ServerAttribute(6137, 6136), new ServerAttribute(6113, 6112), 
            new ServerAttribute(6115, 6114), new ServerAttribute(6117, 6116), new ServerAttribute(6119, 6118), 
            new ServerAttribute(6121, 6120), new ServerAttribute(6123, 6122), new ServerAttribute(6125, 6124), 
            new ServerAttribute(6127, 6126), new ServerAttribute(6129, 6128), new ServerAttribute(6131, 6130), 
            new ServerAttribute(6133, 6132), new ServerAttribute(6135, 6134), NetworkTypes.ReverbHallERType.erWide)
        {
        }        
    }

    /// <summary>
    /// Same layout, shifted to the 5900 block, with erLarge as the default early-reflection type.
    /// </summary>
    public class PathResolver: NetworkSet
    {
        public PathResolver(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, MemoryCollection.addressID, 5900, 
            new ServerAttribute(5903, 5902), new ServerAttribute(5905, 5904), new ServerAttribute(5907, 5906), 
            new ServerAttribute(5911, 5910), new ServerAttribute(5937, 5936), new ServerAttribute(5913, 5912), 
            new ServerAttribute(5915, 5914), new ServerAttribute(5917, 5916), new ServerAttribute(5919, 5918), 
            new ServerAttribute(5921, 5920), new ServerAttribute(5923, 5922), new ServerAttribute(5925, 5924), 
            new ServerAttribute(5927, 5926), new ServerAttribute(5929, 5928), new ServerAttribute(5931, 5930), 
         new ServerAttribute(5933, 5932), new ServerAttribute(5935, 5934), NetworkTypes.ReverbHallERType.erLarge)
        {
        }
    }

    /// <summary>
    /// Same layout in the 3900 block with erModerate, the value the base constructor would also use
    /// if the argument were omitted.
    /// </summary>
    public class ClientProvider: NetworkSet
    {
        public ClientProvider(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, MemoryCollection.dataInstance, 3900,
            new ServerAttribute(3903, 3902), new ServerAttribute(3905, 3904), new ServerAttribute(3907, 3906), 
            new ServerAttribute(3911, 3910), new ServerAttribute(3937, 3936), new ServerAttribute(3913, 3912), 
            new ServerAttribute(3915, 3914), new ServerAttribute(3917, 3916), new ServerAttribute(3919, 3918), 
            new ServerAttribute(3921, 3920), new ServerAttribute(3923, 3922), new ServerAttribute(3925, 3924), 
            new ServerAttribute(3927, 3926), new ServerAttribute(3929, 3928), new ServerAttribute(3931, 3930), 
            new ServerAttribute(3933, 3932), new ServerAttribute(3935, 3934), NetworkTypes.ReverbHallERType.erModerate)
        {
        }
    }

    /// <summary>
    /// Same layout in the 5700 block, also with erModerate.
    /// </summary>
    public class ToolboxOptions: NetworkSet
    {
        public ToolboxOptions(BuilderOptions urlList, int cancelInitialized) 
            : base (urlList, cancelInitialized, MemoryCollection.rootSession, 5700, 
            new ServerAttribute(5703, 5702), new ServerAttribute(5705, 5704), new ServerAttribute(5707, 5706), 
            new ServerAttribute(5711, 5710), new ServerAttribute(5737, 5736), new ServerAttribute(5713, 5712), 
            new ServerAttribute(5715, 5714), new ServerAttribute(5717, 5716), new ServerAttribute(5719, 5718), 
            new ServerAttribute(5721, 5720), new ServerAttribute(5723, 5722), new ServerAttribute(5725, 5724), 
            new ServerAttribute(5727, 5726), new ServerAttribute(5729, 5728), new ServerAttribute(5731, 5730), 
            new ServerAttribute(5733, 5732), new ServerAttribute(5735, 5734), NetworkTypes.ReverbHallERType.erModerate)
        {
        }
    }
}
