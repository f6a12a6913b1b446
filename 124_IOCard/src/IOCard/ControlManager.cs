/*
 * Exposes one input pair of a card as a settings object with two boolean parameters: a source
 * enable and a lock status. GenerateAssistant defines both parameters once, registers them with
 * the loader, then builds one instance per FileTable. Each instance is bound by its index to its
 * own set of parameter instances. Reads assemble a full RensaviaInputPairSettings from the current
 * values, and writes push only the fields the caller marked as set. Each parameter change is
 * forwarded through ViewRegistry as a settings object carrying just that one field.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using SelectionStack = IODevice.SelectionStack<bool>;

namespace PRIRORA.IOCard
{
    internal class ControlManager : ContextLoader<RensaviaInputPairSettings>
    {
        private readonly Dictionary<SymbolSettings, DeploymentManager> parentHandler;

        private ControlManager(int childHandler, FileTable sessionPosition,
            Dictionary<SymbolSettings, DeploymentManager> idInstance)
            : base(childHandler, sessionPosition, idInstance.Values.ToArray())
        {
            parentHandler = idInstance;
            // Must run after parentHandler is assigned, because the getters used to subscribe read
            // that dictionary.
            OpenResource();
        }
        
        internal SelectionStack RebuildReference
        {
            get { return parentHandler[SymbolSettings.SrcEnable] as SelectionStack; }
        }

        internal SelectionStack RemoveFunction
        {
            get { return parentHandler[SymbolSettings.LockStatus] as SelectionStack; }
        }

        public override RensaviaInputPairSettings ExitPackage
        {
            get
            {
                // After disposal, null tells the caller that no settings are available.
                if (Disposed)
                    return null;

                var newSettings = new RensaviaInputPairSettings
                {
                    SrcEnabled = RebuildReference.FormattedValue,
                    LockStatus = RemoveFunction.FormattedValue,
                };
                return newSettings;
            }
        }

        private void OpenResource()
        {
            RebuildReference.ValueUpdated += DeleteResource;
            RemoveFunction.ValueUpdated += OpenServer;
        }

        public override bool AllocateStub(RensaviaInputPairSettings childHandler)
        {
            if (Disposed)
                return false;
            if (childHandler == null)
                return false;
            // Only SrcEnabled is applied here; a LockStatus value in the incoming settings is not
            // written. The result is true even when no field was set.
            if (childHandler.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                RebuildReference.RequestSet(childHandler.SrcEnabled);
            return true;
        }

        private static Dictionary<SymbolSettings, MenuSerializer> OrderOutline(DeploymentLoader childHandler)
        {
            var outlines = new Dictionary<SymbolSettings, MenuSerializer>();
            outlines.Add(SymbolSettings.SrcEnable,
                childHandler.LoadIcon(SymbolSettings.SrcEnable.ToString(), MenuItemStream.firstOptions, true, false));
            outlines.Add(SymbolSettings.LockStatus,
                childHandler.LoadIcon(SymbolSettings.LockStatus.ToString(), MenuItemStream.dataMap, false, true));
            return outlines;
        }

        internal static ControlManager[] GenerateAssistant(DeploymentLoader childHandler, FileTable[] sessionPosition)
        {
            var outlines = OrderOutline(childHandler);
            childHandler.ListAddin(outlines.Values);
            // The indexed Select overload gives each instance its position in sessionPosition. For
            // example, the third FileTable gets index 2, which is passed to the base and also
            // picks that pair's parameter set from the shared definitions.
            return
                sessionPosition.Select((zSession,
                    tileIndex) => new ControlManager(tileIndex, zSession, IconSet.LoadMenuItem(outlines, tileIndex)))
                    .ToArray();
        }

        private void DeleteResource(object childHandler, ParameterValueEventArgs<bool> sessionPosition)
        {
            // Only SrcEnabled is filled in, so listeners receive a partial update rather than a
            // full snapshot.
            var newSettings = new RensaviaInputPairSettings
            {
                SrcEnabled = sessionPosition.Value,
            };
            ViewRegistry(newSettings);
        }

        private void OpenServer(object childHandler, ParameterValueEventArgs<bool> sessionPosition)
        {
            // Carries just LockStatus, mirroring DeleteResource for the other parameter.
            var newSettings = new RensaviaInputPairSettings
            {
                LockStatus = sessionPosition.Value,
            };
            ViewRegistry(newSettings);
        }

        private enum SymbolSettings
        {
            SrcEnable,
            LockStatus,
        }
    }
}
