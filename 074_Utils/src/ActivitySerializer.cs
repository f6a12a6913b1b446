using System;

namespace PRIRORA.UtilsLib
{
    // Keeps the minimum and maximum of the measurements as well.
    // NOTE: Internal values are counts of clock ticks. Normalize against Stopwatch.Frequency.
    public class ActivitySerializer : StoreResolver
    {
        /// <summary>
        /// Sentinels, so the first measurement sets both. Before any measurement these extreme
        /// values are what the properties pass on.
        /// </summary>
        private long min = Int64.MaxValue;
        private long max = Int64.MinValue;

        public ActivitySerializer(string userDataMap, int previousCategory = 10000) : base(userDataMap, previousCategory)
        {
        }

        public float DeleteImage
        {
            get
            {
                return PackageSettings.LoadCommand(max);
            }
        }

        public float SplitEditor
        {
            get
            {
                return PackageSettings.LoadCommand(min);
            }
        }

        public override void GenerateMenuItem()
        {
            base.GenerateMenuItem();
            min = Int64.MaxValue;
            max = Int64.MinValue;
        }

        public override void AddDockingPane(long userDataMap)
        {
            // The base call runs first, so the sample and count update even for values that are
            // not new extremes.
            base.AddDockingPane(userDataMap);

            if (userDataMap < min)
            {
                min = userDataMap;
            }
            if (userDataMap > max)
            {
                max = userDataMap;
            }
        }

        public override void UpdateTreeNode(string userDataMap = null)
        {
            base.UpdateTreeNode(userDataMap);
            Console.WriteLine("{0}  Min: {1} Max: {2}", userDataMap, SplitEditor, DeleteImage);
        }
    }
}
