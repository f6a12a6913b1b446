/*
 * Computes a read-only double offset by adding up the values mapped to boolean attributes
 * ("offsetters") that are currently applied. SplitMenuAndTestStream registers new offsetters under
 * a lock, lets the subclass hook each one through ReducePackage, and then recomputes.
 * DisposeAssistantAndTestStream sums only when ListProcess allows it, passes the total to
 * ShowFormAndTestStream, and enables the attribute. Native conversion and host writes always fail.
 * SymbolStackRegistryTree waits until every offsetter has a confirmed value and recomputes
 * whenever one changes.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    public abstract class FunctionTokenRegistryTree : OutlineTokenRegistryTree ,
                                                 IDecibelRange
    {
        /// <summary>
        /// Maps each switch to the offset it adds when applied. Every read and write of this map
        /// happens under lock(offsetters).
        /// </summary>
        private readonly Dictionary<DomainDesignerRegistryTree<bool> , double> offsetters = new Dictionary<DomainDesignerRegistryTree<bool> , double>();

        protected FunctionTokenRegistryTree( DialogTokenRegistryTree host )
            : base( host )
        {
            // Stays disabled until the first total has been applied.
            IsEnabled = false;
        }

        public override bool IsReadOnly => true;

        internal void SplitMenuAndTestStream( Dictionary<DomainDesignerRegistryTree<bool> , double> newOffsetters )
        {
            lock( offsetters )
            {
                foreach( var entry in newOffsetters )
                {
                    // A key that is already present makes Add throw. Entries added before it
                    // remain, and ReducePackage is not called for any of them.
                    offsetters.Add( entry.Key , entry.Value );
                }
            }
            var source = newOffsetters;
            // Runs outside the lock, and only for the newly supplied keys.
            foreach( var key in from offsetter in source
                                select offsetter.Key )
            {
                ReducePackage( key );
            }
            DisposeAssistantAndTestStream();
        }

        protected void DisposeAssistantAndTestStream()
        {
            double totalOffset;
            lock( offsetters )
            {
                // When the subclass reports that it is not ready, the stored value and IsEnabled
                // are left as they were.
                if( !ListProcess( offsetters ) )
                {
                    return;
                }
                // Example: A→3.0 (applied), B→-1.5 (not applied) and C→2.0 (applied) give 5.0. An
                // empty map sums to 0.
                totalOffset = (from indication in offsetters
                               where IsOffsetterApplied( indication.Key )
                               select indication).Sum( delegate( KeyValuePair<DomainDesignerRegistryTree<bool> , double> indication )
                                                                        {
                                                                            double value = indication.Value;
                                                                            return value;
                                                                        } );
            }
            // The trace, the apply and the enable all happen after the lock is released, so
            // ShowFormAndTestStream runs without holding the map.
            filterHandle.TraceEvent( TraceEventType.Verbose , 0 , "{0} all offsetters confirmed, applying {1}" , this , totalOffset );
            ShowFormAndTestStream( totalOffset );
            IsEnabled = true;
        }

        private bool IsOffsetterApplied( DomainDesignerRegistryTree<bool> offsetter )
        {
            bool applied = ShowAction( offsetter );
            // For a ComponentServiceRegistryTree the meaning is inverted: its offset counts when
            // the switch reads false.
            return (object)offsetter is ComponentServiceRegistryTree ? !applied : applied;
        }

        /// <summary>
        /// By default a total is applied on every recalculation.
        /// </summary>
        protected virtual bool ListProcess( Dictionary<DomainDesignerRegistryTree<bool> , double> offsetters )
        {
            return true;
        }

        protected override bool AreConsideredEqual( double first , double second )
        {
            return ConnectionRegistryTree.DetachBookmark( first , second );
        }

        protected abstract void ReducePackage( DomainDesignerRegistryTree<bool> offsetter );

        protected virtual void ReleasePackage( DomainDesignerRegistryTree<bool> offsetter )
        {
        }

        protected abstract bool ShowAction( DomainDesignerRegistryTree<bool> offsetter );

        /// <summary>
        /// The value is never mapped to a native number, read back from the host, or written to it;
        /// every such member below fails or returns zero.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue( double formattedValue , out ushort nativeValue )
        {
            nativeValue = 0;
            return false;
        }

        public override bool ConvertNativeValueToFormattedValue( ushort nativeValue , out double formattedValue )
        {
            formattedValue = 0.0;
            return false;
        }

        protected override bool SetValueInHost( double formattedValue )
        {
            return false;
        }

        public override void BuildNetParameter()
        {
            ListResourceAndTestStream = new GainParameter( Name , this , this );
        }

        public override bool GetCurrentNativeValue( out ushort nativeValue )
        {
            nativeValue = 0;
            return false;
        }

        public override string AcceptedValues => string.Empty;

        protected override double DeployDirectory( double value )
        {
            return TextFileInvokerStubLoader.ConnectWindow( value , LowerLimitDecibels , UpperLimitDecibels );
        }

        /// <summary>
        /// The limits are constant, which is why RangeChanged never needs to be raised.
        /// </summary>
        public double LowerLimitDecibels => -100.0;

        public double UpperLimitDecibels => 100.0;

        /// <summary>
        /// Handlers are neither stored nor raised.
        /// </summary>
        public event EventHandler RangeChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public override string ToString()
        {
            return $"{Host}.{Name}[{FormattedValue.ToString("F2")}dB]";
        }

        /// <summary>
        /// Removes the change handlers from the switches and clears the map.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Each registered switch is unhooked through ReleasePackage before the map is cleared.
            // The finally block makes sure base.Dispose runs even if a ReleasePackage call throws.
            try
            {
                if( disposing )
                {
                    lock( offsetters )
                    {
                        foreach( var key in offsetters.Keys )
                        {
                            ReleasePackage( key );
                        }
                        offsetters.Clear();
                    }
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
    }
    internal sealed class SymbolStackRegistryTree : FunctionTokenRegistryTree
    { 
        public SymbolStackRegistryTree( DialogTokenRegistryTree host )
            : base( host )
        {
        }

        public override string Name => ActivatorQueueRegistryTree.AchievedGainOffset.ToString();

        protected override void ReducePackage( DomainDesignerRegistryTree<bool> offsetter )
        {
            // ReleasePackage removes this same handler, so the two must stay paired.
            offsetter.valuesMapAndcancelInitialized += OnOffsetterChanged;
        }

        protected override void ReleasePackage( DomainDesignerRegistryTree<bool> offsetter )
        {
            offsetter.valuesMapAndcancelInitialized -= OnOffsetterChanged;
        }

        protected override bool ShowAction( DomainDesignerRegistryTree<bool> offsetter )
        {
            // Only the confirmed value counts, not a value that is still pending.
            return offsetter.ConfirmedFormattedValue;
        }

        private void OnOffsetterChanged( object sender , EventArgs e )
        {
            // Each change event triggers a full recomputation over all offsetters.
            DisposeAssistantAndTestStream();
        }

        protected override bool ListProcess( Dictionary<DomainDesignerRegistryTree<bool> , double> offsetters )
        {
            // Example: if one of three switches has not yet received a confirmed value, nothing is
            // applied. An empty map passes, because All is true on an empty sequence, so 0 is
            // applied.
            return offsetters.Keys.All( ( DomainDesignerRegistryTree<bool> indication ) => indication.ReceivedAnyConfirmedValue );
        }
    }
}
