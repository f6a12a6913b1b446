namespace AudioServer
{
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class providing DefaultXyPannerFolddownParams information to AutomatedEntity instances.
    /// </summary>
    internal class BuilderManager : Singleton<BuilderManager>, IDefaultXyPanner
    {
        private readonly DefaultXyPannerLogic defaultXyPannerLogic;

        public BuilderManager()
        {
            // Gains come from the Rec709 fold-down parameters only; other downmix types are not
            // used here.
            this.defaultXyPannerLogic = new DefaultXyPannerLogic(Singleton<TemplateScope>.Instance.UncheckStore(PannerDownmix.Alternate));
        }

        /// <summary>
        /// Raised when current default's into DefaultXyPannerFolddownParams have changed.
        /// </summary>
        /// <remarks>Monitor changes to avoid polling the values constantly.</remarks>
        public event System.EventHandler DefaultGainsChanged
        {
            // Subscriptions are forwarded to the logic object, so handlers are raised by it and
            // not by this class.
            add { this.defaultXyPannerLogic.DefaultGainsChanged += value; }
            remove { this.defaultXyPannerLogic.DefaultGainsChanged -= value; }
        }

        /// <inheritdoc />
        public double GetGain(FormatComponent sourceFormatComponent, FormatComponent destFormatComponent)
        {
            // Gain from one format component to another, taken from the current defaults.
            return this.defaultXyPannerLogic.GetGain(sourceFormatComponent, destFormatComponent);
        }
    }
}
