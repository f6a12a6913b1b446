using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using System.Configuration;

namespace SystemStartSequencer
{
    /// <summary>
    /// Holds the applications and arguments read from the start-up sequencing XML. The single
    /// instance comes from the Singleton base, and the file is read at most once per instance.
    /// </summary>
    public class ProjectDesigner : Singleton<ProjectDesigner>
    {
        /// <summary>
        /// Set only after both sections parse without error, so a failed attempt leaves this false
        /// and a later call may try again.
        /// </summary>
        private bool parsed;
        private IEnumerable<XElement> applicationXElements;
        private IEnumerable<XElement> argumentXElements;

        public ProjectDesigner()
        {
        }

        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("StartSequencerXmlConfig",
                System.Diagnostics.SourceLevels.Information);

        public void ExitActivity()
        {
            try
            {
                // A second call after a successful parse throws here, but the catch below only
                // traces it, so the caller sees no exception and the first results stay in place.
                if (parsed)
                {
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }

                string[] args = Environment.GetCommandLineArgs();
                string configFilename = null;
                // Every argument is checked, including the executable path, and the last
                // "-config:" wins. For example, "-config:a.xml -config:b.xml" selects b.xml. An
                // empty value after the prefix gives an empty name, not null, so the default is
                // not used.
                foreach (string arg in args)
                {
                    if (arg.StartsWith("-config:"))
                    {
                        configFilename = arg.Substring("-config:".Length);
                    }
                }
                bool configFilenameIsRelative;
                
                // With no option given, the default name is always treated as relative so it
                // resolves beside the program rather than against the working directory.
                if (configFilename == null)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                    configFilename = "SSSConfig.xml";
                    configFilenameIsRelative = true;
                }
                else
                {
                    configFilenameIsRelative = !Path.IsPathRooted(configFilename);
                }

                // A relative name supplied on the command line is also resolved against the
                // executable's location, not the current directory.
                if (configFilenameIsRelative)
                {
                    configFilename = ProcessUtil.ExecutableRelativePathToAbsolute(configFilename);
                }

                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Config file is: {0}", configFilename);

                // A missing file or malformed XML throws here. That lands in the catch, so the
                // properties keep their previous values, which are null on the first call.
                XElement elem = XElement.Load(configFilename);
                
                // Both sections must exist and each must hold at least one child. An empty
                // "applications" or "args" element counts as a parse failure.
                XElement applicationsElem = elem.Element("applications");   // Elements containing application paths to execute, with command line args
                // The stored sequences are lazy LINQ queries over the loaded tree, so each
                // enumeration walks the elements again.
                if (applicationsElem != null && applicationsElem.Elements("application").Any())
                    ApplicationXElements = applicationsElem.Elements("application");
                else
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");

                // The applications are assigned before this check. If "args" is missing,
                // ApplicationXElements stays set while ArgumentXElements stays null and parsed
                // stays false.
                XElement agrElem = elem.Element("args");                    // Arguments for any of the applications defined in the 'applications'
                if (agrElem != null && agrElem.Elements("arg").Any())
                    ArgumentXElements = agrElem.Elements("arg");            // element
                else
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");

                parsed = true;
            }
            catch (Exception ex)
            {
                // All failures, including the repeat-call guard, end here and are only traced.
                // Callers must check the properties for null to detect failure.
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", ex);
            }
        }

        #region Properties

        /// <summary>
        /// Null until a parse reaches this section, and it holds only "application" children of
        /// "applications".
        /// </summary>
        public IEnumerable<XElement> ApplicationXElements
        {
            get { return applicationXElements; }
            private set { applicationXElements = value; }
        }

        /// <summary>
        /// Null until a parse succeeds, and it holds only "arg" children of "args".
        /// </summary>
        public IEnumerable<XElement> ArgumentXElements
        {
            get { return argumentXElements; }
            private set { argumentXElements = value; }
        }
        #endregion
    }
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class OutlineProvider {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal OutlineProvider() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Creates the ResourceManager lazily on first use. There is no lock, so concurrent
                // first calls may each build one, and the last assignment is kept.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SystemStartSequencer.OutlineProvider", typeof(OutlineProvider).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon PRIRORA_Icon {
            get {
                // A null culture makes the lookup use the current thread's UI culture. The cast
                // returns null if the resource is absent and throws if the stored type differs.
                object obj = ResourceManager.GetObject("PRIRORA", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PRIRORALogo_480x800 {
            get {
                object obj = ResourceManager.GetObject("PRIRORALogo_480x800", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PRIRORALogo_HD {
            get {
                // The resource name uses a hyphen, while the property name uses an underscore,
                // because hyphens are not valid in identifiers.
                object obj = ResourceManager.GetObject("PRIRORALogo-HD", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PRIRORALogo_HD1 {
            get {
                object obj = ResourceManager.GetObject("PRIRORALogo-HD1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PRIRORALogo_SD {
            get {
                object obj = ResourceManager.GetObject("PRIRORALogo-SD", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PRIRORALogo_SD1 {
            get {
                object obj = ResourceManager.GetObject("PRIRORALogo-SD1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PRIRORALogo_Small {
            get {
                object obj = ResourceManager.GetObject("PRIRORALogo-Small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
