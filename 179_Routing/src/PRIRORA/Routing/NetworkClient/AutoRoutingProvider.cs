namespace PRIRORA.Routing.NetworkClient
{
    using global::Routing.NetworkClient;

    /// <summary>
    /// Creates an auto-routing function together with a
    /// configuration function.
    /// 
    /// Whenever the configuration function receives new
    /// routing subjects, the auto-routing function is told
    /// so that it can update what it's doing accordingly.
    /// </summary>
    public sealed class AutoRoutingProvider
    {
        /// <summary>
        /// The config function built in the constructor holds the only reference back to this,
        /// through its ValueChanged handler.
        /// </summary>
        private readonly AutoRoutingTriggerSwitchAssignerFunction autoRoutingFunction;

        /// <summary>
        /// Constructs a new AutoRoutingProvider.
        /// </summary>
        /// <param name="functionsNameStem">Stem of the name that should be used for the
        /// auto-routing functions that are created.</param>
        public AutoRoutingProvider(string functionsNameStem)
        {
            // With a stem of "P1" the names are "P1.AutoRoute" and "P1.AutoRoutingContext", so
            // both functions share the stem.
            autoRoutingFunction = new AutoRoutingTriggerSwitchAssignerFunction(string.Concat(functionsNameStem, ".AutoRoute"));

            // Create configuration function that passes the
            // routing subjects on to the auto-routing function
            AutoRoutingConfigFunction configFunction = new AutoRoutingConfigFunction(functionsNameStem + ".AutoRoutingContext");
            // Each received configuration value is forwarded as its subjects only; the event args
            // are not kept.
            configFunction.ValueChanged += OnConfigValueChanged;
        }

        private void OnConfigValueChanged(object sender, RoutingConfigValueEventArgs e)
        {
            this.autoRoutingFunction.ProcessInputSubjects(e.Subjects);
        }
    }
}
