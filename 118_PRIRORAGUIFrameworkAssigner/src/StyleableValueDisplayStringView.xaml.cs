using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
  public class StyleableValueDisplayStringView : ValueDisplayStringViewBase, System.Windows.Markup.IComponentConnector
  {
    private bool nameToken;

    public StyleableValueDisplayStringView()
    {
      InitializeComponent();
      Loaded += LoadedHandler;
    }

    private void LoadedHandler(object sender, RoutedEventArgs e)
    {
      m_textBox = Template.FindName("ActualTextBox", this) as PriroraTextBox;

      if (m_textBox != null)
      {
        m_textBox.AdditionalValidationRules = ValidationRules;
      }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void InitializeComponent() {
        if ((this.nameToken == true)) {
            return;
        }
        this.nameToken = true;
        System.Uri resourceLocater = new System.Uri("/PRIRORA.GUIFramework.Assigner;component/src/styleablevaluedisplaystringview.xaml", System.UriKind.Relative);
        
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.13.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int nameToken, object reasonCount) {
        this.nameToken = true;
    }
  }
}
