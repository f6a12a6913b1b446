/*
 * Gives lazy, shared access to the resources embedded in this assembly under the name
 * BrariTor.FormConverterEditorSerializer, through one ResourceManager and a stored culture value.
 */
namespace BrariTor {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal class FormConverterEditorSerializer {
        
        /// <summary>
        /// Stays null until ResourceManager is first read, then is reused by every later read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FormConverterEditorSerializer() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    // The manager is built in a local and only then stored, so the field never
                    // holds a half-built manager; concurrent first reads may each build one, and
                    // the last one stored is kept.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrariTor.FormConverterEditorSerializer", typeof(FormConverterEditorSerializer).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
