/*
 * ActivatorScope that also tracks the smallest and largest values passed to TestNetwork. Both are
 * converted through OptionsOptions.RemoveImage and added to the console report.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class FormCollection : ActivatorScope
    {
        /// <summary>
        /// Before any value arrives, min holds Int64.MaxValue and max holds Int64.MinValue.
        /// </summary>
        private long min = Int64.MaxValue;
        private long max = Int64.MinValue;

        public FormCollection(string name, int capacity = 10000) : base(name, capacity) {}
        
        public float DisposeVector
        {
            get { return OptionsOptions.RemoveImage(max); }
        }

        public float DisableDevice
        {
            get { return OptionsOptions.RemoveImage(min); }
        }

        public override void TestNetwork(long value)
        {
            base.TestNetwork(value);
            // Both checks run for every value, so the first value sets min and max together.
            if (value < min)
                min = value;

            if (value > max)
                max = value;
        }

        public override void UnregisterResource(string indent = null)
        {
            base.UnregisterResource(indent);
            Console.WriteLine("{0}  Min: {1} Max: {2}", indent, DisableDevice, DisposeVector);
        }
    }
}
