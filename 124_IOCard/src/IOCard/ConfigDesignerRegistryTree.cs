/*
 * Gain-style double attributes that are parsed from text, limited in decibels and written to a
 * NetworkTokenRegistryTree host. OutlineTokenRegistryTree turns a string into a double and hands
 * it to RequestSet. EmulatorEditorRegistryTree subscribes to the host's
 * ConnectActivity.ValueChanged when it is built and unsubscribes when it is disposed; each change
 * calls Navigate and then raises RangeChanged. Writes convert the formatted value to a native
 * ushort and pass it to host.SelectRegistry while holding a lock on host.SortEmulator.
 * ConfigDesignerRegistryTree is a read-only variant with fixed ±100 limits whose conversions are
 * delegated to the host's ConnectDrive.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Base class for settable double attributes
    /// </summary>
    public abstract class OutlineTokenRegistryTree : DomainDesignerRegistryTree<double>
    {
        protected OutlineTokenRegistryTree( DialogTokenRegistryTree host )
            : base( host )
        {
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so RequestSet runs only after a successful parse: "1.5"
        /// requests 1.5, while "abc" returns false and requests nothing. double.TryParse uses the
        /// current culture.
        /// </summary>
        protected override bool SetValue( string paramValue )
        {
            double value;
            return double.TryParse( paramValue, out value ) && RequestSet( value );
        }
    }

    public abstract class EmulatorEditorRegistryTree : OutlineTokenRegistryTree,
                                                  IDecibelRange
    {
        protected internal EmulatorEditorRegistryTree( NetworkTokenRegistryTree host )
            : base( host )
        {
            // Keeps the host under its gain-specific type, because the members used below exist
            // only on NetworkTokenRegistryTree; Dispose later sets this to null.
            GainParameterHost = host;
            // Dispose removes this handler again. Without that, the host would keep this object
            // alive and keep calling into it.
            host.ConnectActivity.ValueChanged += OperatingLevelSettingOnValueChanged;
        }

        protected NetworkTokenRegistryTree GainParameterHost
        {
            get;
            private set;
        }

        protected DiskOptionsRegistryTree CheckComponentAndTestStream
        {
            get;
            set;
        }

        /// <summary>
        /// Subclasses must set CheckComponentAndTestStream before either limit is read. A limit
        /// delegate that was never set gives 0. ConfigDesignerRegistryTree gives -100 and 100.
        /// </summary>
        public double LowerLimitDecibels => CheckComponentAndTestStream.LowerLimit?.Invoke() ?? 0;

        public double UpperLimitDecibels => CheckComponentAndTestStream.UpperLimit?.Invoke() ?? 0;

        /// <summary>
        /// After Dispose has cleared the host, this throws instead of returning the host's
        /// ConnectActivity.DetachBookmark.
        /// </summary>
        protected double RebuildCommandAndTestStream()
        {
            var gainParameterHost = GainParameterHost;
            if( gainParameterHost == null )
            {
                throw new InvalidOperationException( "No host attached to gain device parameter" );
            }
            return gainParameterHost.ConnectActivity.DetachBookmark;
        }

        /// <summary>
        /// Passes the value to ConnectWindow together with the current decibel limits, which are
        /// re-read on every call.
        /// </summary>
        protected override double DeployDirectory( double value )
        {
            return TextFileInvokerStubLoader.ConnectWindow( value , LowerLimitDecibels , UpperLimitDecibels );
        }

        protected override bool AreConsideredEqual( double first , double second )
        {
            return ConnectionRegistryTree.DetachBookmark( first , second );
        }

        public override bool GetCurrentNativeValue( out ushort nativeValue )
        {
            nativeValue = 0;
            // With no host, ?. gives null, and null == true is false, so the method returns false
            // with nativeValue still 0.
            return GainParameterHost?.DeployAspect( out nativeValue ) == true;
        }

        /// <summary>
        /// Three outcomes: an inactive attribute is traced and rejected, and a failed conversion is
        /// rejected. With no host the method returns true without writing anything. Otherwise the
        /// write succeeds only if SelectRegistry accepts the native value.
        /// </summary>
        protected sealed override bool SetValueInHost( double formattedValue )
        {
            if( !IsActive )
            {
                filterHandle.TraceEvent( TraceEventType.Verbose , 0 , "{0} WriteToMemory: parameter is not active, so not writing {1} to memory" , this  , formattedValue );
                return false;
            }

            ushort nativeValue;
            if( !ConvertFormattedValueToNativeValue( formattedValue , out nativeValue ) )
            {
                return false;
            }
            var gainParameterHost = GainParameterHost;
            if( gainParameterHost != null )
            {
                // Code that locks the same SortEmulator object cannot interleave with this write.
                lock ( gainParameterHost.SortEmulator )
                {
                    if( !gainParameterHost.SelectRegistry( nativeValue ) )
                    {
                        filterHandle.TraceEvent( TraceEventType.Warning , 0 , "{0} WriteToMemory: FAILED to set memory to {1}" , this , formattedValue );
                        return false;
                    }
                }
            }
            return true;
        }

        private void OperatingLevelSettingOnValueChanged( object sender , EventArgs e )
        {
            // The sender is expected to be a DockingPaneTreeRegistryTree, because its
            // DetachBookmark is read for the trace text.
            var source = sender as DockingPaneTreeRegistryTree;
            filterHandle.TraceEvent( TraceEventType.Information , 0 , "{0} OperatingLevelSettingOnValueChanged: gain recalculating for new OpLvl {1}dBu" , this , source.DetachBookmark.ToString( "F2" ) );
            // Navigate runs before RangeChanged is raised, so listeners are notified only after it
            // has finished.
            Navigate();
            OpenBookmarkAndTestStream();
        }

        public override void BuildNetParameter()
        {
            // The parameter object gets this attribute for both of its last two arguments; this
            // class implements IDecibelRange.
            ListResourceAndTestStream = new GainParameter( Name , this , this );
        }

        public event EventHandler RangeChanged;

        protected void OpenBookmarkAndTestStream()
        {
            // Copying the delegate into a local means the null check and the call see the same
            // handler list, even if a handler is removed in between.
            var rangeChanged = RangeChanged;
            if( rangeChanged != null )
            {
                rangeChanged( this , EventArgs.Empty );
            }
        }

        public override string AcceptedValues => CheckComponentAndTestStream.ToString();

        /// <summary>
        /// Runs whatever the value of disposing. Unsubscribing comes before the host is cleared,
        /// because the host reference is needed to reach ConnectActivity.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            var gainParameterHost = GainParameterHost;
            if( gainParameterHost != null )
            {
                var connectActivity = gainParameterHost.ConnectActivity;
                if( connectActivity != null )
                {
                    connectActivity.ValueChanged -= OperatingLevelSettingOnValueChanged;
                }
                GainParameterHost = null;
            }
            var checkComponentAndTestStream = CheckComponentAndTestStream;
            if( checkComponentAndTestStream != null )
            {
                checkComponentAndTestStream.Dispose();
            }
            base.Dispose( disposing );
        }

        public override string ToString()
        {
            // For example, Host "Card1", Name "Gain" and a value of 3.14159 give
            // "Card1.Gain[3.14dB]".
            return $"{Host}.{Name}[{FormattedValue.ToString("F2")}dB]";
        }
    }

    public class ConfigDesignerRegistryTree : EmulatorEditorRegistryTree
    {
        private readonly string name;

        public ConfigDesignerRegistryTree( NetworkTokenRegistryTree host , string name )
            : base( host )
        {
            this.name = name;
            CheckComponentAndTestStream = new DiskOptionsRegistryTree
                                            {
                                                LowerLimit = GetLowerLimit ,
                                                UpperLimit = GetUpperLimit
                                            };
        }

        public override string Name => name;

        /// <summary>
        /// Requests are always reported as blocked, and any attempt to change this throws.
        /// </summary>
        protected override bool RequestsBlocked
        {
            get
            {
                return true;
            }
            set
            {
                throw new InvalidOperationException( "Achieved gain is read only" );
            }
        }

        public override bool CanSetValueInHost => false;

        /// <summary>
        /// Conversion belongs to the host's ConnectDrive. Without a host or a drive, the method
        /// returns false with a zero result.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue( double formattedValue , out ushort nativeValue )
        {
            var connectDrive = GainParameterHost?.ConnectDrive;
            if( connectDrive != null )
            {
                return connectDrive.ConvertFormattedValueToNativeValue( formattedValue , out nativeValue );
            }
            nativeValue = 0;
            return false;
        }

        public override bool ConvertNativeValueToFormattedValue( ushort nativeValue , out double formattedValue )
        {
            var connectDrive = GainParameterHost?.ConnectDrive;
            if( connectDrive != null )
            {
                return connectDrive.ConvertNativeValueToFormattedValue( nativeValue , out formattedValue );
            }
            formattedValue = 0.0;
            return false;
        }

        /// <summary>
        /// Passed as delegates to CheckComponentAndTestStream, which makes the range a fixed -100
        /// to 100.
        /// </summary>
        private static double GetLowerLimit()
        {
            return -100.0;
        }

        private static double GetUpperLimit()
        {
            return 100.0;
        }
    }
}
