using System.Windows;
using System.Windows.Controls;
using NetworkTypes;
using TempestUIFramework.Interfaces;
using TempestUIFramework.Options;
using TempestUIFramework.Types;
using IODeviceViewModels;
using DanteStageBoxGUIViewModels;
using System.Timers;
using Cmd.Interpreter;
using TempestDanteIODeviceViewModels;
using DanteIPNetAssignerUI;
using PRIRORA.UtilsLib;
using SoundSystemsUtils;
using TempestUIFramework;
using Microsoft.Win32;
using SB1612ViewModels;
using SB_32_24_ViewModels;

namespace PRIRORA.DanteStageboxGUI
{
    /// <summary>
    /// Represents the user control for the Focus View GUI.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    public partial class FocusView : UserControl
    {

        #region Construction...
        /// <summary>
        /// Initializes a new instance of the <see cref="FocusView"/> class.
        /// </summary>
        public FocusView()
        {
            // Loads FocusView.xaml and assigns the stageBoxFocusView field, so it stays null until
            // this call and must not be touched before it.
            InitializeComponent();
        }
        #endregion
    }
}
