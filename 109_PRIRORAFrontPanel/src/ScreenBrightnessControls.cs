/*
 * Builds the surface, lights and screen brightness assigner functions, a stored-default function
 * for each, and store and recall actions that pair each live function with its default. It also
 * creates one assigner control per screen that has brightness enabled and starts a
 * ScreenBrightnessFunctionsSwapper. The swapper calls the three Reassign methods at once and on
 * each app network mode change, so the store/recall actions and per-screen controls follow the
 * current function ids. Store actions report their text through the status bar, and a SCReen
 * command level sets the min and max of every per-screen control.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using NetworkTypes.GeneratedConstants;

#endregion

namespace PRIRORA.FrontPanel
{
    /// <summary>
    /// Initializes the screen brightness control and sets up assignments.
    /// </summary>
    public class ScreenBrightnessControls
    {
        /// <summary>
        /// The swapper reuses these names both to build network function ids and, as control names,
        /// to find the front-panel value and text controls to assign.
        /// </summary>
        internal const string c_srfBrtFuncName = "SurfaceBrightness";
        internal const string c_srfBrtTxtFuncName = "SurfaceBrightnessText";
        internal const string c_lightBrtFuncName = "LightsBrightness";
        internal const string c_lightBrtTxtFuncName = "LightsBrightnessText";
        internal const string c_screenBrtFuncName = "ScreenBrightness";
        internal const string c_screenBrtTxtFuncName = "ScreenBrightnessText";
        /// <summary>
        /// Every function here is created as Regular with regular and index both 0; the swapper
        /// later builds ids with other regularities for network modes.
        /// </summary>
        private const AssignerRegularity c_regularity = AssignerRegularity.Regular;
        private const int c_regular = 0;

        /// <summary>
        /// Surface starts at 25, while lights and screen both use the default of 50.
        /// </summary>
        private static readonly RealValueEventArgs DefaultSurfaceBrightness = new RealValueEventArgs(25);
        private static readonly RealValueEventArgs DefaultScreenBrightness = new RealValueEventArgs(50);
        /// <summary>
        /// Ids of the stored-default functions stay fixed; only the live ids paired with them
        /// change on reassignment.
        /// </summary>
        private readonly NetworkFunctionId m_DefaultSurfaceBrightnessFn;
        private readonly NetworkFunctionId m_DefaultLightsBrightnessFn;
        private readonly NetworkFunctionId m_DefaultScreenBrightnessFn;

        /// <summary>
        /// Recall actions are built with the live id first and the default id second, and store
        /// actions with the pair reversed; the Reassign methods keep that order.
        /// </summary>
        private readonly StoreRecallDefaultBrightnessAssignerFunction m_surfaceRecallFn;
        private readonly StoreRecallDefaultBrightnessAssignerFunction m_surfaceStoreFn;
        private readonly StoreRecallDefaultBrightnessAssignerFunction m_lightsRecallFn;
        private readonly StoreRecallDefaultBrightnessAssignerFunction m_lightsStoreFn;
        private readonly StoreRecallDefaultBrightnessAssignerFunction m_screenRecallFn;
        private readonly StoreRecallDefaultBrightnessAssignerFunction m_screenStoreFn;

        /// <summary>
        /// Holds controls only for screens whose BrightnessEnabled flag is set, and stays empty if
        /// there are none.
        /// </summary>
        private readonly List<ScreenBrightnessAssignerControl> m_brightnessControls = new List<ScreenBrightnessAssignerControl>();

        public ScreenBrightnessControls()
        {
            #region Create brightness functions

            //------------------
            // Brightness functions
            //------------------

            var surfaceFunction = new BrightnessFunction(c_srfBrtFuncName, c_regularity, c_regular, c_regular,
                DefaultSurfaceBrightness, new[] {"Brt", "Surface Brightness"});
            var lightsFunction = new BrightnessFunction(c_lightBrtFuncName, c_regularity, c_regular, c_regular,
                DefaultScreenBrightness, new[] { "Brt", "Lights Brightness" });
            var screenFunction = new BrightnessFunction(c_screenBrtFuncName, c_regularity, c_regular, c_regular,
                DefaultScreenBrightness, new[] { "Brt", "Screen Brightness" });
            // These Unit-location ids are only the first pairing for store/recall; the swapper
            // replaces them whenever mode data is available.
            var surfaceNetFuncId = new NetworkFunctionId(surfaceFunction.GenericAssignerFunction.Id, AssignerFunctionLocation.Unit);
            var lightsNetFuncId = new NetworkFunctionId(lightsFunction.GenericAssignerFunction.Id, AssignerFunctionLocation.Unit);
            var screenNetFuncId = new NetworkFunctionId(screenFunction.GenericAssignerFunction.Id, AssignerFunctionLocation.Unit);

            //------------------
            // Default brightness functions
            //------------------

            var defaultSurfaceFunction = new DefaultBrightnessFunction("DefaultSurfaceBrightness", c_regularity, c_regular, c_regular,
                DefaultSurfaceBrightness, new[] { "DBrt", "Default Surface Brightness" });
            var defaultLightsFunction = new DefaultBrightnessFunction("DefaultLightsBrightness", c_regularity, c_regular, c_regular,
                DefaultScreenBrightness, new[] { "DBrt", "Default Lights Brightness" });
            var defaultScreenFunction = new DefaultBrightnessFunction("DefaultScreenBrightness", c_regularity, c_regular, c_regular,
                DefaultScreenBrightness, new[] { "DBrt", "Default Screen Brightness" });
            m_DefaultSurfaceBrightnessFn = new NetworkFunctionId(defaultSurfaceFunction.GenericAssignerFunction.Id, AssignerFunctionLocation.Unit);
            m_DefaultLightsBrightnessFn = new NetworkFunctionId(defaultLightsFunction.GenericAssignerFunction.Id, AssignerFunctionLocation.Unit);
            m_DefaultScreenBrightnessFn = new NetworkFunctionId(defaultScreenFunction.GenericAssignerFunction.Id, AssignerFunctionLocation.Unit);

            //------------------
            // Store / recall functions
            //------------------

            m_surfaceRecallFn = MakeDefaultStoreRecallFunc(surfaceNetFuncId, m_DefaultSurfaceBrightnessFn, 
                "RecallDefaultSurfaceBrightness", c_regularity, c_regular, c_regular);
            // Only store actions are given a report text; recall actions pass null.
            m_surfaceStoreFn = MakeDefaultStoreRecallFunc(m_DefaultSurfaceBrightnessFn, surfaceNetFuncId, 
                "StoreDefaultSurfaceBrightness", c_regularity, c_regular, c_regular, "Stored default surface brightness value");
            m_lightsRecallFn = MakeDefaultStoreRecallFunc(lightsNetFuncId, m_DefaultLightsBrightnessFn,
                "RecallDefaultLightsBrightness", c_regularity, c_regular, c_regular);
            m_lightsStoreFn = MakeDefaultStoreRecallFunc(m_DefaultLightsBrightnessFn, lightsNetFuncId,
                "StoreDefaultLightsBrightness", c_regularity, c_regular, c_regular, "Stored default lights brightness value");
            m_screenRecallFn = MakeDefaultStoreRecallFunc(screenNetFuncId, m_DefaultScreenBrightnessFn,
                "RecallDefaultScreenBrightness", c_regularity, c_regular, c_regular);
            m_screenStoreFn = MakeDefaultStoreRecallFunc(m_DefaultScreenBrightnessFn, screenNetFuncId,
                "StoreDefaultScreenBrightness", c_regularity, c_regular, c_regular, "Stored default screen brightness value");

            #endregion

            #region Load screen controls

            // The controls must exist before the swapper is created, because its constructor may
            // reassign them straight away.
            foreach (var screen in ScreenConfiguration.Instance.GetScreens().Where(x => x.BrightnessEnabled))
                m_brightnessControls.Add(ScreenBrightnessAssignerControl.FromScreenSettings(screen));

            // The swapper is not kept in a field; it stays reachable through its subscription to
            // the app mode ValueChanged event. It must be created after the store/recall actions
            // and controls above, because its constructor calls back into the Reassign methods,
            // which use them.
            new ScreenBrightnessFunctionsSwapper(this);

            #endregion Load screen controls

            #region Command tree

            var commandLevel = new CmdLevel("SCReen", "Screen brightness test commands");
            commandLevel.AddCmd(new Cmd("setMIN", "Set min brightness", SetMin, new Argument[]
            {
                new MandatoryArgument("min", "Min screen brightness"),
            }));
            commandLevel.AddCmd(new Cmd("setMAX", "Set max brightness", SetMax, new Argument[]
            {
                new MandatoryArgument("max", "Max screen brightness")
            }));

            Interp.Instance.AddCmd(commandLevel);

            #endregion
        }

        /// <summary>
        /// Building every action here ensures each one is subscribed to OnReportStore; reportStore
        /// defaults to null when no report text is wanted.
        /// </summary>
        private StoreRecallDefaultBrightnessAssignerFunction MakeDefaultStoreRecallFunc(NetworkFunctionId storeFunctionId,
            NetworkFunctionId recallFunctionId, string name,
            AssignerRegularity regularity, int regular, int index, string reportStore = null)
        {
            var action = new StoreRecallDefaultBrightnessAssignerFunction(storeFunctionId, recallFunctionId, name,
                regularity, regular, index, reportStore);
            action.ReportStoreEvent += OnReportStore;
            return action;
        }

        /// <summary>
        /// Only text events go to the status bar, as long-duration messages; other event types are
        /// ignored.
        /// </summary>
        private void OnReportStore(object o, EventArgs e)
        {
            if (e is TextValueEventArgs)
            {
                StatusBar.SendMessage(new StatusMsgEventArgs((e as TextValueEventArgs).TxtValue, StatusMessageDuration.Long));
            }
        }

        /// <summary>
        /// Re-pairs the surface store/recall actions with a new live function id and keeps the same
        /// stored-default id, live id first for recall and second for store.
        /// </summary>
        public void ReassignSurfaceBrightnessFunctions(NetworkFunctionId newId)
        {
            m_surfaceRecallFn.ReAssignFunctions(newId, m_DefaultSurfaceBrightnessFn);
            m_surfaceStoreFn.ReAssignFunctions(m_DefaultSurfaceBrightnessFn, newId);
        }

        public void ReassignLightsBrightnessFunctions(NetworkFunctionId newId)
        {
            m_lightsRecallFn.ReAssignFunctions(newId, m_DefaultLightsBrightnessFn);
            m_lightsStoreFn.ReAssignFunctions(m_DefaultLightsBrightnessFn, newId);
        }

        /// <summary>
        /// Unlike the surface and lights variants, this also reassigns every per-screen control to
        /// the new id when screen brightness configuration is enabled. When that setting is off, or
        /// no screen has brightness enabled, only the store/recall actions change.
        /// </summary>
        public void ReassignScreenBrightnessFunctions(NetworkFunctionId newId)
        {
            m_screenRecallFn.ReAssignFunctions(newId, m_DefaultScreenBrightnessFn);
            m_screenStoreFn.ReAssignFunctions(m_DefaultScreenBrightnessFn, newId);

            if (ProcessUtil.EnableScreenBrightnessConfiguration)
            {
                foreach (var control in m_brightnessControls)
                {
                    // The location carried by the new id is used, so a Remote id from a network
                    // mode is assigned as remote.
                    Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.Front, newId, newId.Location);
                }
            }
        }

        #region Command handlers

        /// <summary>
        /// The same minimum goes to every loaded per-screen control; with none loaded the command
        /// has no effect.
        /// </summary>
        private void SetMin(UserArgumentValues args)
        {
            int min;
            args.GetInt32ValueForArgument("min", out min);

            foreach (var brtCtrl in m_brightnessControls)
            {
                brtCtrl.MinValue = (uint) min;
            }
        }

        /// <summary>
        /// Works like SetMin, for the maximum value.
        /// </summary>
        private void SetMax(UserArgumentValues args)
        {
            int max;
            args.GetInt32ValueForArgument("max", out max);

            foreach (var brtCtrl in m_brightnessControls)
            {
                brtCtrl.MaxValue = (uint) max;
            }
        }

        #endregion Command handlers
    }
}
