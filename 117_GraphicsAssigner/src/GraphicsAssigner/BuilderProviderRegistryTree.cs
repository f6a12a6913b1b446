/*
 * Acts as a switch function whose real target follows a displayed name. One helper control is
 * bound to "SelectedSSFavoriteView" at this function's regularity, index and number. Whenever that
 * helper's display changes, a second helper is re-bound to the function named by the displayed
 * text. Switch presses on this function are then forwarded to that second helper, so the target
 * changes with the selected view.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class BuilderProviderRegistryTree : AssignerFunction
    {
        #region 字段

        private AutoEventAssignerControl m_HelperCtrl;
        private AutoEventAssignerControl m_HelperSelectControl;

        private readonly int _index;
        private readonly AssignerRegularity _regularity;
        private readonly int _regular;
        #endregion

        #region 构造函数

        public BuilderProviderRegistryTree(string name, int index, AssignerRegularity regularity, int regular)
            : base(name, regularity, index, regular, DisplayAs.LED, null, InputValidity.Digital, OutputValidity.Digital, DisplayUnits.Text,
                   LedColourType.RedInput, true)
        {
            _index = index;
            _regularity = regularity;
            _regular = regular;

            m_HelperCtrl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.LED, 0, 0);
            m_HelperSelectControl = new AutoEventAssignerControl(name + "_HelperSelectControl", AssignerRegularity.LED, 0, 0);

            // The handler is attached before AssignByName, so no display change reported after the
            // assignment is missed.
            m_HelperCtrl.DisplayChanged += m_HelperCtrl_DisplayChanged;

            Assigner.TheAssigner.AssignByName(m_HelperCtrl, "SelectedSSFavoriteView", _regularity, _index, _regular,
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
            // Re-binds the select helper to the function whose name is the text now displayed,
            // keeping this function's regularity, index and number.
            Assigner.TheAssigner.AssignByName(m_HelperSelectControl, (e as TextValueEventArgs).TxtValue,
                                              _regularity, _index, _regular, AssignerFunctionLocation.MainSwitchAndOutputControl);
        }
        #endregion

        #region 父类成员重写

        /// <summary>
        /// 父类输入数据处理函数
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Only switch input is forwarded. Other value kinds are ignored.
            if (e is SwitchValueEventArgs)
            {

                m_HelperSelectControl.Send(e);
            }
        }
        #endregion
    }
}
