/*
 * Defines the overview screen's networked assigner as a ConnectedAssigner for the Overview
 * component. It acts as assigner master with clients to the Switcher and Tsm servers, and its
 * dictionary sizes are read from the ini file. It attaches a latency manager only on a console or
 * when pretending to be on one. Its status events are forwarded to the status bar, and the
 * IReportsAssignerDictionarySizes members return the sizes from its IAssignerInternals
 * implementation.
 */
using System;
using PRIRORA.AssignerNetworked;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
    public class OverviewAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager m_assignerDictionarySizeManager;

        public OverviewAssigner()
            : base(ServerLocation.AssignerMaster, ComponentType.Overview, Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
            AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.Object) : null), true, false, true,
            new[]
            {
                new ClientCreationInfo
                {
                    ServerLocation = ServerLocation.Switcher,
                    ServerNetworkComponentType = NetworkComponentType.Switcher
                },
                new ClientCreationInfo
                {
                    ServerLocation = ServerLocation.Tsm,
                    ServerNetworkComponentType = NetworkComponentType.Omega
                }
            })
        {
            // Constructed with this instance after the base constructor has finished.
            m_assignerDictionarySizeManager = new AssignerDictionarySizeManager(this);
            // Sets the status bar as the default message display for assigner controls.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            base.AssignerStatusEvent += OnAssignerStatusEvent;
        }
        
        private static void OnAssignerStatusEvent(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
        
        public int GetControlDictionarySize()
        {
            // The cast reaches the explicit IAssignerInternals implementation, which is not
            // callable directly on this class.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
