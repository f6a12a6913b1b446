/*
 * A knob control, displayed as gain, that passes MinTrim, MaxTrim and DefaultTrim to its base
 * class and keeps its value in the showfile under Monitoring without grouping. Its two overridden
 * properties combine the trim limits with FloorLevel and ZeroLevel, and each hardware update calls
 * CloneVector on the BitmapInfo target.
 */
namespace AudioServer
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class GroupStream : ActivatorService
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        public static readonly string[] Legends = new[] { "Alt", "Alt Trim" };
        public const double MinTrim = -20;
        public const double MaxTrim = 20;
        public const double DefaultTrim = double.NaN;
        public static readonly string[] Alts = new[] { "Alt", "Alt Lvl", "Alt Level" };

        public const double FloorLevel = -10000;

        public const double ZeroLevel = 0;
        public const double OffLevel = -85;

        private readonly BitmapInfo target;

        public GroupStream(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
            : base(DefaultValue, MinTrim, MaxTrim, DefaultTrim)
        {
            this.target = target;

            SetFunctions(
                 new KnobGenericAssignerFunction(name, assignerType, index, inputId, DisplayAs.DisplayAsGain, Legends, this),
                 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                 new NoGenericGrouping(this));
        }

        /// <summary>
        /// Math.Min(-20, -10000) gives -10000, so FloorLevel decides the result while both
        /// constants keep these values.
        /// </summary>
        public override double ConnectAddin { get { return Math.Min(MinTrim, FloorLevel); } }
        /// <summary>
        /// Math.Max(20, 0) gives 20, so MaxTrim decides the result here.
        /// </summary>
        public override double SelectOptions { get { return Math.Max(MaxTrim, ZeroLevel); } }

        protected override void UpdateHardware()
        {
            this.target.CloneVector();
        }
    }
}
