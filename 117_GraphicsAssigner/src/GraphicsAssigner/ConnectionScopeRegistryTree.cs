/*
 * Drives one LED switch from two mute-grouping helpers. One is the master switch on ON_AIR and the
 * other the master setup switch on ON_AIR_SETUP. Each helper's displayed LED state is stored, and
 * Determine shows the setup state whenever it is meaningful, otherwise the master state. The
 * master helper's prepare event also copies its input and output validity onto this function.
 * Switch presses go to the setup helper while it has any state other than None, and to the master
 * helper otherwise.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class ConnectionScopeRegistryTree : AssignerFunction
    {
        #region 字段

        private AutoEventAssignerControl m_MasterSwitchCtrl;
        private AutoEventAssignerControl m_MasterSetupSwitchControl;
        /// <summary>
        /// Last LED state shown by the master switch helper. It is used when the setup state is
        /// None or Unknown.
        /// </summary>
        private LedStatus _state = LedStatus.None;
        /// <summary>
        /// Last LED state shown by the setup helper. None means no state has been received yet.
        /// </summary>
        private LedStatus _sourceState = LedStatus.None;
        #endregion

        #region 构造函数

        public ConnectionScopeRegistryTree(string name, int index, AssignerRegularity regularity, int regular)
            : base(name, regularity, index, regular, DisplayAs.LED, null, InputValidity.Digital, OutputValidity.Digital, DisplayUnits.Text,
                   LedColourType.GreenInput, true)
        {
            m_MasterSwitchCtrl = new AutoEventAssignerControl(name + "_MasterSwitchCtrl", AssignerRegularity.LED, 0, 0);
            m_MasterSetupSwitchControl = new AutoEventAssignerControl(name + "_MasterSetupSwitchControl", AssignerRegularity.LED, 0, 0);

            m_MasterSwitchCtrl.PrepareChanged += m_MasterSwitchCtrl_PrepareChanged;
            m_MasterSwitchCtrl.DisplayChanged += m_MasterSwitchCtrl_SelectChanged;
            m_MasterSetupSwitchControl.DisplayChanged += m_MasterSetupSwitchControl_DisplayChanged;

            // Both helpers are bound at index 0 for this function's number, whatever index was
            // passed in. The index only reaches the base class.
            Assigner.TheAssigner.AssignByName(m_MasterSwitchCtrl, "MuteGroupingMasterSwitch",
                                              AssignerRegularity.ON_AIR, 0, regular, AssignerFunctionLocation.CROSS_POINT_LED);
            Assigner.TheAssigner.AssignByName(m_MasterSetupSwitchControl, "MuteGroupingMasterSetupSwitch",
                                              AssignerRegularity.ON_AIR_SETUP, 0, regular, AssignerFunctionLocation.ON_DISK);
        }

        #endregion

        #region 事件处理函数

        /// <summary>
        /// Copies the master helper's validity onto this function, so it follows the master
        /// switch's availability.
        /// </summary>
        private void m_MasterSwitchCtrl_PrepareChanged(object sender, PrepareEventArgs e)
        {
            SetOutputValidity(e.OutputValid, true);
            SetInputValidity(e.InputValid, true);
        }

        /// <summary>
        /// 辅助控件Displayed事件处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_MasterSwitchCtrl_SelectChanged(object sender, ValueEventArgs e)
        {
            var ledValue = e as LedValueEventArgs;
            if (ledValue != null)
            {
                _state = ledValue.LedStatus;
                Determine();
            }
        }

        /// <summary>
        /// 辅助控件Displayed事件处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_MasterSetupSwitchControl_DisplayChanged(object sender, ValueEventArgs e)
        {
            var ledValue = e as LedValueEventArgs;
            if (ledValue != null)
            {
                _sourceState = ledValue.LedStatus;
                Determine();
            }
        }

        #endregion

        #region 成员方法

        /// <summary>
        /// The setup state takes priority only when it is known. Unknown and None both fall back to
        /// the master state.
        /// </summary>
        private void Determine()
        {
            if (_sourceState != LedStatus.Unknown && _sourceState != LedStatus.None)
            {
                SendToDisplays(_sourceState.ToLedValueEventArgs());
            }
            else
            {
                SendToDisplays(_state.ToLedValueEventArgs());
            }
        }

        #endregion

        #region 父类成员重写
        /// <summary>
        /// 父类输入数据处理函数
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs)
            {
                // An Unknown setup state still sends presses to the setup helper, even though
                // Determine then shows the master state.
                if (_sourceState != LedStatus.None)
                {
                    m_MasterSetupSwitchControl.Send(e);
                    return;
                }
                m_MasterSwitchCtrl.Send(e);
            }
        }
        #endregion
    }
}
