/*
 * Toolbar invoker that builds one ProcessDesigner per pair of input suffix and trim function from
 * a path's monitor block, then sets up forwarding functions from a set of names to the
 * SourceABSelect function id. The first two designers are exposed as DeleteEmulator and
 * CloneBitmap. Two event handlers drive linking: a prepare event records whether output validity
 * is known, and a later display event acts only when it was. While the LED is not off, the display
 * event links the two designers' action-linkable functions, and it unlinks both when the LED is
 * off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using XmlFileHelper = AudioServer.InputProcessingBlock;

namespace AudioServer {
    internal class DockingPaneAttribute: ToolbarInvoker {
        /// <summary>
        /// Set by SearchDisk; CheckMenu ignores display events unless the most recent prepare event
        /// carried a known output validity.
        /// </summary>
        private bool lastMessageAndreasonCount;
        
        internal ProcessDesigner DeleteEmulator {
            // Relies on AllocateImage having stored at least two sections; index 0 holds the first
            // suffix paired in ClearStub.
            get { return Sections [0]; }
        }
        
        internal ProcessDesigner CloneBitmap {
            get { return Sections [1]; }
        }
        
        /// <summary>
        /// Written from its caller (TeltanexSerializer): the path is the block's parameter family.
        /// </summary>
        public DockingPaneAttribute(AssignerRegularity regularity, int regular, AutoSection section, Path path)
            : base(path, regularity, regular, section) {
            ClearStub(path);
            AllocateSymbol();
        }
        
        private void ClearStub(Path nameToken) {
            // The monitor block must be an InputProcessingBlock, because the as cast gives null
            // otherwise and reading TrimFunctions then throws NullReferenceException.
            IEnumerable<RealGenericFunction> functions = (nameToken.GetProcessingBlock(Path.ProcessingBlockType.MonitorBlock) as XmlFileHelper).TrimFunctions;
            // Zip pairs suffixes and trim functions in order and stops at the shorter sequence, so
            // extra entries on either side get no section; for example, three suffixes and two
            // functions give two sections.
            ProcessDesigner[] sections = Enumerable.ToArray (Enumerable.Zip (XmlFileHelper.InputSuffixes, functions, CloneDockingPane));
            AllocateImage (sections);
        }
        
        private void AllocateSymbol() {
            // The OutlineStream carries the owner and suffix list that CleanAspect needs to build
            // each forwarding context.
            var outline = new OutlineStream();
            outline.nameToken = this;
            outline.reasonCount = Enumerable.ToArray (XmlFileHelper.InputSuffixes);
            var sourceSelectId = new FunctionId("SourceABSelect", Regularity, Regular, 0);
            
            // Names from both lists are walked in order, and each becomes a context whose
            // forwarded ids are the name joined with every suffix. For example, a name X with
            // suffixes 1 and 2 gives ids X1 and X2, all with this block's regularity and regular
            // number.
            foreach (var context in Enumerable.Select (Enumerables.Flatten (new IEnumerable<string>[] {ProcessDesigner.HidePlugin, ReferenceLoader.UpdateStub}),
                                                       outline.syncObjectLength ?? (outline.syncObjectLength = outline.CleanAspect))) {
                // Each forwarding assigner function is built from the context's forwarding name,
                // regularity and regular number, the SourceABSelect id, the index converter and
                // the context's forwarded ids.
                new FunctionForwardingAssignerFunction<EnumValueEventArgs<ChannelSource>>(context.ForwardingFunctionName,
                                                                                         context.ForwardingFunctionRegularity,
                                                                                         context.ForwardingFunctionRegular, 0,
                                                                                         sourceSelectId,
                                                                                         AssignerFunctionLocation.Here,
                                                                                         IndexConverter.reasonCount ?? (IndexConverter.reasonCount = new FunctionForwardingAssignerFunction<EnumValueEventArgs<ChannelSource>>.ValueEventArgsToIndex(IndexConverter.nameToken.CheckComponent)),
                                                                                         AssignerFunctionLocation.Here,
                                                                                         context.ForwardedFunctionIDs);
            }
        }
        
        #region Event Handlers
        private void SearchDisk(object nameToken, PrepareEventArgs reasonCount) {
            XmlFileHelper.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                         "{0} got link status prepare from {1}: {2}",
                                                         this, nameToken, reasonCount);
            
            // Only OutputValidUnknown clears the flag; any other validity lets CheckMenu act.
            lastMessageAndreasonCount = reasonCount.OutputValid != OutputValidity.OutputValidUnknown;
        }
        
        
        private void CheckMenu(object nameToken, ValueEventArgs reasonCount) {
            XmlFileHelper.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                         "{0} got link status display from {1}: {2}",
                                                         this, nameToken, reasonCount);
            
            if (lastMessageAndreasonCount) {
                // The cast requires display events to carry LedValueEventArgs; any other type
                // throws InvalidCastException.
                if (((LedValueEventArgs)reasonCount).LedStatus != LedStatus.Off) {
                    // Any LED status other than Off links the two designers together.
                    ActionLink.LinkWith(DeleteEmulator.ActionLinkableFunctions,
                                        CloneBitmap.ActionLinkableFunctions);
                } else {
                    // When the LED is Off, each side is unlinked separately.
                    ActionLink.Unlink(DeleteEmulator.ActionLinkableFunctions);
                    ActionLink.Unlink(CloneBitmap.ActionLinkableFunctions);
                }
            }
        }
        #endregion
        
        private ProcessDesigner CloneDockingPane(string nameToken, RealGenericFunction reasonCount) {
            // Used as the Zip selector: each designer gets this invoker as owner, zero, its suffix
            // and its trim function.
            return new ProcessDesigner(this, 0, nameToken, reasonCount);
        }
        
        #region Nested type: OutlineStream
        /// <summary>
        /// Holds the owner, the suffix list and a cached context-building delegate for
        /// AllocateSymbol.
        /// </summary>
        private sealed class OutlineStream {
            public DockingPaneAttribute nameToken;
            public string[] reasonCount;
            public Func<string, StoreContext<string, int, AssignerRegularity, FunctionId[]>> syncObjectLength;

            #region Methods
            /// <summary>
            /// Builds the context for one name: the name itself, the owner's Regular and
            /// Regularity, and one FunctionId per suffix, produced by a PaneSerializer that
            /// remembers the name.
            /// </summary>
            internal StoreContext<string, int, AssignerRegularity, FunctionId[]> CleanAspect(string nameToken) {
                var serializer = new PaneSerializer();
                serializer.reasonCount = this;
                serializer.nameToken = nameToken;
                return new StoreContext<string, int, AssignerRegularity, FunctionId[]>(serializer.nameToken, this.nameToken.Regular,
                                                                         this.nameToken.Regularity,
                                                                         Enumerable.ToArray (Enumerable.Select (reasonCount, serializer.CheckComponent)));
            }
            #endregion
        }
        #endregion
        
        #region Nested type: PaneSerializer
        private sealed class PaneSerializer {
            public string nameToken;
            public DockingPaneAttribute.OutlineStream reasonCount;

            #region Methods
            internal FunctionId CheckComponent(string nameToken) {
                // Joins the remembered name with the given suffix and stamps the owner's
                // regularity, its regular number and zero.
                return new FunctionId(this.nameToken + nameToken, reasonCount.nameToken.Regularity, reasonCount.nameToken.Regular, 0);
            }
            #endregion
        }
        #endregion

        [Serializable]
        private sealed class IndexConverter {
            public static FunctionForwardingAssignerFunction<EnumValueEventArgs<ChannelSource>>.ValueEventArgsToIndex reasonCount;
            public static readonly IndexConverter nameToken = new IndexConverter();

            #region Methods
            internal int CheckComponent(EnumValueEventArgs<ChannelSource> nameToken) {
                // Subtracts one from the enum's underlying value, so a value of 1 gives index 0
                // and a value of 3 gives index 2.
                return (int)nameToken.EnumValue - 1;
            }
            #endregion
        }
    }
}
