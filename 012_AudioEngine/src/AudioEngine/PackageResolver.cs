/*
 * Holds five settable doubles, A through E, and resets them to fixed defaults in CloseStub, which
 * the constructor calls.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CommonLib;

namespace AudioEngine {
    internal class PackageResolver {
        private double a;
        private double b;
        private double c;
        private double d;
        private double e;

        public PackageResolver() {
            CloseStub();
        }

        public double A
        {
            get => a;
            set => a = value;
        }

        public double B
        {
            get => b;
            set => b = value;
        }

        public double C
        {
            get => c;
            set => c = value;
        }

        public double D
        {
            get => d;
            set => d = value;
        }

        public double E
        {
            get => e;
            set => e = value;
        }

        /// <summary>
        /// Can be called again to restore the defaults. E alone is set to 1.0, so a reset instance
        /// is not all zeros.
        /// </summary>
        public void CloseStub() {
            A = 0.0;
            B = 0.0;
            C = 0.0;
            D = 0.0;
            E = 1.0;
        }
    }
}
