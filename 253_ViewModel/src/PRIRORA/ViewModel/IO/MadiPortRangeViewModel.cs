/*
 * Keeps a display name made from the abstract Classification plus an optional valid label, and
 * rebuilds it whenever the label's value or validity changes or the shared current model changes.
 * Derived classes call BuildRedundantPortPairs once to split an even port count into
 * PortPairViewModel children. Each pair creates its two ports through the overridable BuildPort.
 * Load binds the label and the value display to assigner controls scoped by regularity and number.
 * Dispose detaches every event handler attached in the constructor before dropping its child
 * references.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.SystemCapabilities;
using PRIRORA.ViewModel.IO.Device;

namespace PRIRORA.ViewModel.IO
{
    public abstract class MadiPortRangeViewModel : ContainerViewModel
    {
        /// <summary>
        /// customDisplayNameFunc replaces the source of GroupedDisplayName; when it is null,
        /// GroupedDisplayName simply returns DisplayName.
        /// </summary>
        protected MadiPortRangeViewModel(short number, AssignerRegularity regularity, Func<string> customDisplayNameFunc = null)
        {
            // displayName must be non-null before RefreshDisplayName runs, because both the
            // DisplayName getter and setter assert against null.
            this.displayName = string.Empty;
            this.regularity = regularity;
            this.number = number;

            this.regularityRange = customDisplayNameFunc ?? GetDefaultGroupedDisplayName;

            AddChildren(
                Name = new LabelDisplayViewModel(),
                SelectedValueDisplayString = new ValueDisplayStringViewModel()
                );
            Name.OutputValidityChanged += OnNameOutputValidityChanged;
            Name.ValueChanged += OnNameValueChanged;

            // The handler is removed in Dispose; without that, the shared instance would keep
            // calling RefreshDisplayName on a disposed object.
            ModelViewModel.Instance.CurrentChanged += OnCurrentModelChanged;

            // This calls the abstract Classification before any derived constructor body has run,
            // so overrides must not rely on state set there.
            RefreshDisplayName();
        }

        public abstract string Classification { get; }

        public AssignerRegularity Regularity => regularity;

        public int Number => number;

        public LabelDisplayViewModel Name
        {
            get { return label; }
            private set { label = value; }
        }

        public string DisplayName
        {
            get
            {
                PriroraAssert.Assert(displayName != null);

                return displayName;
            }

            protected set
            {
                PriroraAssert.Assert(value != null);

                // Equal values return early, so PropertyChanged fires only on a real change.
                if (displayName == value)
                    return;

                displayName = value;
                this.OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// This is evaluated on every read, and this class raises no change notification for it, so
        /// bindings see a new value only when they read it again.
        /// </summary>
        public string GroupedDisplayName => regularityRange();

        public ValueDisplayStringViewModel SelectedValueDisplayString
        {
            get { return selectedValueDisplayString; }
            private set { selectedValueDisplayString = value; }
        }

        public ReadOnlyCollection<PortPairViewModel> PortPairs
        {
            get { return portPairs; }
            private set { portPairs = value; }
        }

        /// <summary>
        /// Yields lazily the first and then the second port of each pair, so pairs 1 and 2 give
        /// ports 1, 2, 3 and 4. It is empty before the pairs are built and after Dispose.
        /// </summary>
        public IEnumerable<DeviceBulkIOPortViewModel> BulkIOPorts
        {
            get
            {
                if (PortPairs != null)
                    foreach (PortPairViewModel pair in PortPairs)
                    {
                        yield return pair.FirstPort;
                        yield return pair.SecondPort;
                    }
            }
        }

        /// <summary>
        /// Call this once, with an even count. For example, 8 ports give pairs 1 to 4, and each
        /// pair builds its two ports from its pair number, so the ports are numbered 1 to 8.
        /// </summary>
        protected void BuildRedundantPortPairs(int totalPortCount)
        {
            PriroraAssert.Assert(totalPortCount % 2 == 0);
            PriroraAssert.Assert(PortPairs == null);

            int redundantPortCount = totalPortCount / 2;

            PortPairViewModel[] pairs = Enumerable.Range(1, redundantPortCount)
                .Select(BuildPortPair)
                .ToArray();

            PortPairs = new ReadOnlyCollection<PortPairViewModel>(pairs);
            AddChildren(PortPairs);
        }

        /// <summary>
        /// This is the factory handed to each PortPairViewModel; overrides can supply another port
        /// type, and the base sets PortNumber to the same on-card number.
        /// </summary>
        protected virtual DeviceBulkIOPortViewModel BuildPort(short numberOnCard)
        {
            return new DeviceBulkIOPortViewModel(this, numberOnCard)
            {
                PortNumber = numberOnCard
            };
        }

        private void OnNameOutputValidityChanged(object sender, EventArgs e)
        {
            RefreshDisplayName();
        }

        private void OnNameValueChanged(object sender, EventArgs e)
        {
            RefreshDisplayName();
        }

        private void OnCurrentModelChanged(object sender, EventArgs e)
        {
            RefreshDisplayName();
        }

        /// <summary>
        /// Appends the label after Classification with one space, so classification X with label Y
        /// gives "X Y"; a null or empty label leaves just the classification.
        /// </summary>
        protected virtual string BuildDisplayName(string label)
        {
            string displayName = Classification;

            if (!string.IsNullOrEmpty(label))
            {
                displayName += " " + label;
            }

            return displayName;
        }

        /// <summary>
        /// Returns null when Name is gone or its output is not valid, so an invalid label never
        /// reaches the display name.
        /// </summary>
        protected string GetLabel()
        {
            LabelDisplayViewModel label = Name;

            if (label?.OutputValid != OutputValidity.OutputValid)
                return null;

            return label.Value;
        }

        protected void RefreshDisplayName()
        {
            DisplayName = BuildDisplayName(GetLabel());
        }

        /// <summary>
        /// base.Load runs first. The label binds as CardName and the value display as ParamDisplay,
        /// and the scope is disposed right after both controls are built.
        /// </summary>
        public override void Load()
        {
            base.Load();

            AssignerScope context = new AssignerScope
            {
                Regularity = Regularity,
                Regular = Number,
            };
            using (context)
                context.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Name,                                         "CardName"                },
                    { SelectedValueDisplayString,                   "ParamDisplay"            }
                });
        }

        /// <summary>
        /// Handlers are detached before the child references are dropped; base.Dispose sits in
        /// finally so it still runs if unsubscribing throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ModelViewModel.Instance.CurrentChanged -= OnCurrentModelChanged;

                    var label = Name;
                    if (label != null)
                    {
                        label.OutputValidityChanged -= OnNameOutputValidityChanged;
                        label.ValueChanged -= OnNameValueChanged;
                    }

                    Name = null;
                    SelectedValueDisplayString = null;
                    PortPairs = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private string GetDefaultGroupedDisplayName()
        {
            return DisplayName;
        }

        private PortPairViewModel BuildPortPair(int pairNumber)
        {
            return new PortPairViewModel(this, pairNumber, BuildPort);
        }

        private string displayName;
        /// <summary>
        /// This is the source for GroupedDisplayName: either the caller's function or
        /// GetDefaultGroupedDisplayName.
        /// </summary>
        private readonly Func<string> regularityRange;

        private readonly AssignerRegularity regularity;
        private readonly int number;

        private LabelDisplayViewModel label;
        private ValueDisplayStringViewModel selectedValueDisplayString;

        private ReadOnlyCollection<PortPairViewModel> portPairs;
    }
}
