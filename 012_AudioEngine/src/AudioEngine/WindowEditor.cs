/*
 * Registers DisconnectAspect for message 68, which carries a lower word, an upper word and a
 * location for each card. Each triple is read in that order and passed with the sender's rank to
 * the base classifier.
 */
namespace AudioEngine
{
    public class WindowEditor : EmulatorInfo
    {
        internal WindowEditor(ActivatorInfo activator) :
            base(activator)
        {
            activeManager.TestClient(68, DisconnectAspect);
        }

        internal override void DisconnectAspect(PathList message)
        {
            for (var num = 0; num < UncheckMethod; num++)
            {
                var lower = message.TestClient();
                var upper = message.TestClient();
                var location = message.IncreaseWindow();
                DisableWindow(num, lower, upper, message.DisposeWindow.DspRedundancyRank, location);
            }
        }
    }
}
