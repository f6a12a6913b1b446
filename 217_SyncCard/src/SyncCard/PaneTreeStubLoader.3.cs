/*
 * Turns decoded device replies into events. RebuildConfig handles each timecode reply: it applies
 * the reported frame rate, may step the value back one frame, and raises rootWrapper for every
 * reply. It raises the timecode events only when the value differs from the last one kept in
 * uriToken. The other handlers check the reply's CopyNetwork value, decode it into an event
 * argument and raise their own event if it has subscribers. Each handler passes its reply to
 * SplitStub on every path, once any data has been read.
 */
#region Using Directives

using System;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;

#endregion

namespace SyncCard
{
    public partial class PaneTreeStubLoader
    {
        public event EventHandler<PaneResolverRegistryTree> rootWrapper;
        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe on another
        /// thread between the check and the call cannot leave it null.
        /// </summary>
        void DetachBitmap(PaneResolverRegistryTree urlList) {var cancelInitialized = rootWrapper; if(null != cancelInitialized) cancelInitialized(this, urlList);}

        internal void RebuildConfig(FunctionListRegistryTree urlList)
        {
            var cancelInitialized = new PaneResolverRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);

            // Corrects a jump of two frames. If the new frame number is exactly two above the
            // stored one, it is moved back one frame, up to 25 times in a row. Any other reply, or
            // a 26th such jump, resets the counter. Example: stored frame 10 and new frame 12
            // gives 11. Only FrameNumber is compared, so a jump from the last frame of one second
            // to frame 1 of the next never matches.
            if (cancelInitialized.LoadControl.FrameNumber == uriToken.FrameNumber + 2 && handlerCollection < 25)
            {
                cancelInitialized.LoadControl.BackOneFrame();
                handlerCollection++;
            }
            else
            {
                handlerCollection = 0;
            }

            // The rate is applied before any event here, so a frameChanged notification comes
            // ahead of rootWrapper and the timecode events.
            CurrentFrameRate = cancelInitialized.QuoteOptions;
            DetachBitmap(cancelInitialized);
            // rootWrapper has already been raised by this point. A value equal by Timecode's ==
            // operator stops here, so tcChanged and tcRecv fire only on a new value and uriToken
            // keeps the old one.
            if (cancelInitialized.LoadControl == uriToken)
                return;

            // A clone is stored and handed to listeners, which keeps the stored value separate
            // from the reply's decoded object.
            Timecode parentVersion = (Timecode) cancelInitialized.LoadControl.Clone();

            if (tcChanged != null)
                tcChanged(this, new TimecodeValueEventArgs(new TimeFromTimecode(cancelInitialized.QuoteOptions, parentVersion)));
            if (tcRecv != null)
                tcRecv(this, new TimecodeInputEventArgs(parentVersion));

            uriToken = parentVersion;
        }

        public event EventHandler<DeviceEditorRegistryTree> childId;

        /// <summary>
        /// Decodes with CurrentFrameRate as it is when the reply is handled and raises childId.
        /// InsertConfig and SearchComponent do the same for outputInstance and activeVariable.
        /// </summary>
        internal void DisconnectSymbol(FunctionListRegistryTree urlList)
        {
            // Only replies with CopyNetwork equal to 4 are decoded; others release the packet
            // and return.
            if (urlList.CopyNetwork != 4) { FunctionListRegistryTree.SplitStub(urlList); return; }

            DeviceEditorRegistryTree cancelInitialized = new DeviceEditorRegistryTree(urlList.DeleteSolution, CurrentFrameRate);
            FunctionListRegistryTree.SplitStub(urlList);
            if (childId == null) return;
            childId(this, cancelInitialized);
        }

        public event EventHandler<DeviceEditorRegistryTree> outputInstance;

        internal void InsertConfig(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork != 4) { FunctionListRegistryTree.SplitStub(urlList); return; }

            DeviceEditorRegistryTree cancelInitialized = new DeviceEditorRegistryTree(urlList.DeleteSolution, CurrentFrameRate);
            FunctionListRegistryTree.SplitStub(urlList);
            if(outputInstance == null) return;
            outputInstance(this, cancelInitialized);
        }

        public event EventHandler<DeviceEditorRegistryTree> activeVariable;

        internal void SearchComponent(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork != 4) { FunctionListRegistryTree.SplitStub(urlList); return; }

            DeviceEditorRegistryTree cancelInitialized = new DeviceEditorRegistryTree(urlList.DeleteSolution, CurrentFrameRate);
            FunctionListRegistryTree.SplitStub(urlList);
            if(activeVariable == null) return;
            activeVariable(this, cancelInitialized);

        }
        public event EventHandler<PluginSettingsRegistryTree> nextUri;
        internal void RemoveSymbol(FunctionListRegistryTree urlList)
        {
            // Only a CopyNetwork value of 8 is accepted; any other value releases the packet
            // and returns.
            const int cancelInitialized = 8;
            if ((int)urlList.CopyNetwork != cancelInitialized) { FunctionListRegistryTree.SplitStub(urlList); return; }
            // Unlike the handlers above, this payload is decoded without a frame rate.
            PluginSettingsRegistryTree userData = new PluginSettingsRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);
            if(nextUri == null) return;
            nextUri(this, userData);
        }
        public event EventHandler<PluginScopeRegistryTree> captionDisposed;
        /// <summary>
        /// UncheckReference and UnregisterDomain decode the same argument type and differ only in
        /// the event they raise, captionDisposed or categoryAvailable.
        /// </summary>
        internal void UncheckReference(FunctionListRegistryTree urlList)
        {
            // Empty replies, with CopyNetwork below 1, are released and return before
            // decoding.
            if (urlList.CopyNetwork < 1) { FunctionListRegistryTree.SplitStub(urlList); return; }
            PluginScopeRegistryTree cancelInitialized = new PluginScopeRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);
            if(captionDisposed == null) return;
            captionDisposed(this, cancelInitialized);
        }

        public event EventHandler<PluginScopeRegistryTree> categoryAvailable;

        internal void UnregisterDomain(FunctionListRegistryTree urlList)
        {
            if (urlList.CopyNetwork < 1) { FunctionListRegistryTree.SplitStub(urlList); return; }

            PluginScopeRegistryTree cancelInitialized = new PluginScopeRegistryTree(urlList.DeleteSolution);
            FunctionListRegistryTree.SplitStub(urlList);
            if(categoryAvailable == null) return;
            categoryAvailable(this, cancelInitialized);
        }
    }
}
