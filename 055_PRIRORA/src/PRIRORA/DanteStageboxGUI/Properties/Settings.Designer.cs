namespace PRIRORA.DanteStageboxGUI.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCode( "Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0" )]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ( Settings )global::System.Configuration.SettingsBase.Synchronized( new Settings() );

        public static Settings Default => defaultInstance;
    }
}
