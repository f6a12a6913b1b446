/*
 * MEF-exported factory that creates stage box drivers. A static map from each driver type to a
 * constructor delegate is the single source, and the supported classifications are derived from it
 * by reading each type's DeviceClassification attribute. CreateDeviceDriver looks up the requested
 * type and invokes its delegate, passing the chain index narrowed to ushort. It returns null when
 * construction throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    [Export(typeof(ConnectionService))]
    public class ToolboxLayout : ConnectionService
    {
        private static readonly Dictionary<Type, Func<TreeNodeDictionary, ushort, DockingPaneSerializer>> queryID =
            new Dictionary<Type, Func<TreeNodeDictionary, ushort, DockingPaneSerializer>>()
                {
                    {typeof (DockingPaneHelper), ShowDevice},
                    {typeof (GroupEditor), SaveStub},
                    {typeof (ConnectionScope), ReplaceToolbar},
                    {typeof (FormSet), SortVector},
                };
        /// <summary>
        /// Static initializers run in textual order, so queryID must stay above this line or Keys
        /// would be read from null. ToDictionary throws during type initialization if two types
        /// share a classification.
        /// </summary>
        private static readonly Dictionary<Classification, Type> activeFont =
            queryID.Keys.ToDictionary(ClearPlugin, QuoteStub);
        public ToolboxLayout()
        {
        }
        Dictionary<Classification, Type> ConnectionService.SupportedClassifications
        {
            get { return activeFont; }
        }

        ResourceType ConnectionService.CreateDeviceDriver(Type queryID, TreeNodeDictionary activeFont, int sessionCache)
        {
            DockingPaneSerializer.messageInitialized.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                                              "Factory.CreateDeviceDriver \"{0}\" on {1}.",
                                                              queryID, activeFont.Id);
            // An unknown type is reported by an exception. A constructor failure is reported by a
            // null return.
            if (!ToolboxLayout.queryID.ContainsKey(queryID))
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}",
                                                              queryID));

            try
            {
                // In an unchecked context the int-to-ushort cast wraps; for example, 70000 becomes
                // 4464.
                return ToolboxLayout.queryID[queryID].Invoke(activeFont, (ushort) sessionCache);
            }
            catch (Exception)
            {
                // Any exception from the driver constructor is swallowed, and the caller sees only
                // null.
                return null;
            }
        }

        public override string ToString()
        {
            return "StageBox driver factory";
        }

        private static DockingPaneSerializer ShowDevice(TreeNodeDictionary queryID, ushort activeFont)
        {
            return new DockingPaneHelper(queryID, activeFont);
        }

        private static DockingPaneSerializer SaveStub(TreeNodeDictionary queryID, ushort activeFont)
        {
            return new GroupEditor(queryID, activeFont);
        }

        private static DockingPaneSerializer ReplaceToolbar(TreeNodeDictionary queryID, ushort activeFont)
        {
            return new ConnectionScope(queryID, activeFont);
        }

        private static DockingPaneSerializer SortVector(TreeNodeDictionary queryID, ushort activeFont)
        {
            return new FormSet(queryID, activeFont);
        }

        private static Classification ClearPlugin(Type queryID)
        {
            // Reads the DeviceClassification attribute on the driver type. A type without it would
            // fail here, during static setup.
            return ActionEditorAspectToken.DeployCommand<DeviceClassificationAttribute>(queryID, false).Classification;
        }

        private static Type QuoteStub(Type queryID)
        {
            return queryID;
        }
    }
}
