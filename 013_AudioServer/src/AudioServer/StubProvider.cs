/*
 * A monitor-section route source labelled "Alt Stereo Return" that makes its input routes through
 * the injected DomainEventArgs.
 */
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
    internal class StubProvider : EditorCollection
    {
        private readonly DomainEventArgs _returnSource;

        public StubProvider(DomainEventArgs returnSource)
            : base(MonitorSectionFormatCategory.Alt)
        {
            _returnSource = returnSource;
        }

        #region EditorCollection Members
        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            // Arguments are passed leg first, then slot, and the leg defaults to 0.
            return _returnSource.NavigateTemplate(leg, inputSlot);
        }

        public override string RouteName => "Alt Stereo Return";
        #endregion
    }
}
