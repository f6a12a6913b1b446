/*
 * Combines two local text functions into one current name: the console name, which defaults to the
 * machine name, and the Dante ownership name, which defaults to null. A change to either control
 * raises CurrentNameChanged with the name recomputed, and a non-empty ownership name takes
 * precedence over the console name. One instance is expected; it is kept in a static field that
 * TheSettingsViewer asserts is set when read.
 */
#region Using Directives

using System;

using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

using TalbeVikProcessUtil = PRIRORA.UtilsLib.ProcessUtil;


#endregion

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    public class DanteOwnershipNameSettingViewer
    {
        private static DanteOwnershipNameSettingViewer sm_TheSettingsViewer;

        public DanteOwnershipNameSettingViewer()
        {
            PriroraAssert.Assert(sm_TheSettingsViewer == null);

            // Same name, regularity and indices as the id in ConsoleNameSettingViewer, so both
            // viewers refer to the same console name function.
            var assignerFunctionNumber1 = new NetworkFunctionId("ConsoleNameSetting", //#:FunctionName
                                                                AssignerRegularity.PerConsole,
                                                                0,
                                                                0,
                                                                AssignerFunctionLocation.Here);

            var assignerFunctionNumber2 = new NetworkFunctionId("Dante.OwnershipName", //#:FunctionName
                                                                AssignerRegularity.PerConsole,
                                                                0,
                                                                0,
                                                                AssignerFunctionLocation.Here);


            ConsoleNameSetting = new FunctionViewerControl(assignerFunctionNumber1, new TextValueEventArgs(TalbeVikProcessUtil.MachineName));
            OwnershipNameSetting = new FunctionViewerControl(assignerFunctionNumber2, new TextValueEventArgs((string)null));

            // Both handlers are attached only after both controls exist, so a change on either
            // side can rebuild CurrentName from both.
            ConsoleNameSetting.ValueChanged += DanteOwnershipChanged;
            OwnershipNameSetting.ValueChanged += DanteOwnershipChanged;

            sm_TheSettingsViewer = this;
        }

        public static DanteOwnershipNameSettingViewer TheSettingsViewer
        {
            get
            {
                PriroraAssert.Assert(sm_TheSettingsViewer != null);
                return sm_TheSettingsViewer;
            }
        }

        FunctionViewerControl ConsoleNameSetting { get; }

        FunctionViewerControl OwnershipNameSetting { get; }

        public string CurrentName
        {
            get
            {
                // The ownership value may be null or render as empty text, and in both cases the
                // console name is returned. For example, ownership "" with console "Desk1" gives
                // "Desk1", while ownership "Stage" gives "Stage".
                string ownershipName = OwnershipNameSetting.Value?.ToDisplayString();
                if (String.IsNullOrEmpty(ownershipName))
                {
                    return ConsoleNameSetting.Value.ToDisplayString();
                }
                return ownershipName;
            }
        }
        #region "MISRA Declaration - Ours"
        event EventHandler<TextValueEventArgs> m_CurrentNameChanged;
        #endregion


        /// <summary>
        /// Handlers are added and removed without a lock: a new delegate list is built from a
        /// snapshot of the field and stored only if the field still holds that snapshot, otherwise
        /// the loop retries with a fresh snapshot.
        /// </summary>
        public event EventHandler<TextValueEventArgs> CurrentNameChanged
        {
            add
            {
                EventHandler<TextValueEventArgs> ev;
                EventHandler<TextValueEventArgs> newev;
                do
                {
                    ev = m_CurrentNameChanged;
                    newev = (EventHandler<TextValueEventArgs>)Delegate.Combine(ev, value);
                } while (ev != System.Threading.Interlocked.CompareExchange(ref m_CurrentNameChanged, newev, ev));
            }
            remove
            {
                EventHandler<TextValueEventArgs> ev;
                EventHandler<TextValueEventArgs> newev;
                do
                {
                    ev = m_CurrentNameChanged;
                    newev = (EventHandler<TextValueEventArgs>)Delegate.Remove(ev, value);
                } while (ev != System.Threading.Interlocked.CompareExchange(ref m_CurrentNameChanged, newev, ev));
            }
        }

        void DispatchNameChanged()
        {
            // The args carry the name computed at dispatch time from both controls, not the raw
            // value of the control that changed.
            m_CurrentNameChanged?.Invoke(this, new TextValueEventArgs(CurrentName));
        }

        /// <summary>
        /// Ignores sender and args because the combined name has to be rebuilt from both controls
        /// anyway.
        /// </summary>
        void DanteOwnershipChanged(object sender, EventArgs e)
        {
            DispatchNameChanged();
        }
    }
}
