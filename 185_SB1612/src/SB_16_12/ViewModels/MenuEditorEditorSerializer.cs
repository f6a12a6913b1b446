 /*
  * Subclasses AssignableControlAttribute, adding no members; its constructor passes the parentUri
  * string and a ChannelSwitchInputParameterId straight to the base constructor.
  */
 using PRIRORA.SB_16_12;
 using PRIRORA.UIFramework.Assigner.Annotations;
 
namespace SB_16_12.ViewModels
 {
     internal class MenuEditorEditorSerializer : AssignableControlAttribute
    {
         public MenuEditorEditorSerializer(string parentUri, ChannelSwitchInputParameterId cancelAvailable)
             : base(parentUri,cancelAvailable)
        {
        }
    }
 }
