/*
 * Holds five signal values, which RegisterTreeNode sets to 0 for A through D and to 1 for E. The
 * constructor calls it, and it can be called again to restore those values.
 */
namespace AudioEngine
{ // console bindings
    class StreamToken
    {
        public StreamToken()
        {
            RegisterTreeNode();
        }
        // signals
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public double E { get; set; }
        public void RegisterTreeNode()
        {
            A = 0;
            B = 0;
            C = 0;
            D = 0;
            E = 1;
        }
    }
}
