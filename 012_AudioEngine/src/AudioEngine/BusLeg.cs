/*
 * Holds one bus input leg's route and gain as plain mutable state. Both construction and Reset put
 * the leg on the silence route with zero gain.
 */
namespace AudioEngine {
    internal class BusLeg {
        private int m_route;
        private double m_gain;

        public BusLeg() {
            Reset();
        }

        public void Reset() {
            m_route = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
            m_gain = 0.0;
        }

        public int Route {
            get => m_route;
            set => m_route = value;
        }

        public double Gain {
            get => m_gain;
            set => m_gain = value;
        }
    }
}
