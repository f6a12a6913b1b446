/*
 * Lights its LED when the selected view matches its caption, and selects that view when pressed. A
 * helper is bound to "SelectedSSFavoriteView" at this function's regularity, index and number.
 * Each display change on the helper turns the LED on if the text equals the caption and off
 * otherwise. Any input sends the caption text to the helper.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class ContextTypeRegistryTree : AssignerFunction
    {
        #region 字段

        private AutoEventAssignerControl m_HelperCtrl;

        private string m_Caption;    // 文本条

        #endregion

        #region 构造函数

        public ContextTypeRegistryTree(string name, int index, AssignerRegularity regularity, int regular, string caption)
            : base(name, regularity, index, regular, DisplayAs.LED, null, InputValidity.Digital, OutputValidity.Digital, DisplayUnits.Text,
                   LedColourType.RedInput, true)
        {
            m_Caption = caption;

            m_HelperCtrl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.LED, 0, 0);
            m_HelperCtrl.DisplayChanged += m_HelperCtrl_DisplayChanged;
            Assigner.TheAssigner.AssignByName(m_HelperCtrl, "SelectedSSFavoriteView", regularity, index, regular,
                                              AssignerFunctionLocation.MainSwitchAndOutputControl);
        }
        #endregion

        #region 事件处理函数
        /// <summary>
        /// 辅助控件Displayed事件处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_HelperCtrl_DisplayChanged(object sender, ValueEventArgs e)
        {
            var ledValue =
                ((e as TextValueEventArgs).TxtValue == m_Caption) ? LedValueEventArgs.On : LedValueEventArgs.Off;

            SendToDisplays(ledValue);
        }
        #endregion

        #region 父类成员重写

        /// <summary>
        /// 父类输入数据处理函数
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Sends the caption for every input value, not only switch presses.
            m_HelperCtrl.Send(new TextValueEventArgs(m_Caption));
        }
        #endregion
    }
}
