/*
 * Keeps a path manager in step with the configured network interfaces. UpdateConfiguration runs
 * once MEF has satisfied the imports and again on every ConfiguredInterfacesChanged event, and it
 * does nothing while the interfaces await specification. Otherwise it disables any existing path
 * manager and cycles every environment through PublishDialog then CloneWindow. It then builds a
 * new manager from the browsing services, interfaces and environments, and starts it with
 * InsertTeltanex. AllocateDeviceAndClonePane disables the current manager and releases the
 * environments.
 */
namespace PRIRORA.TempestDante
{
    using System.Linq;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.NetworkConfig;
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Exported only as IServerBootstrapComponent, so importers see it through that interface
    /// rather than by its own type.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ProjectFactoryActivityService : IPartImportsSatisfiedNotification, IServerBootstrapComponent
    {
        private readonly BuilderTableActivityService browsingServices;
        private readonly IProvidesConfiguredInterfaces configuredInterfaces;
        private readonly TempestDanteEnvironment[] environments;
        /// <summary>
        /// Null until an update yields a manager, and replaced by each later update.
        /// </summary>
        private PathManagerActivityService pathManager;

        [ImportingConstructor]
        private ProjectFactoryActivityService(
            [ImportMany] IEnumerable<TempestDanteEnvironment> environments,
            BuilderTableActivityService browsingServices,
            IProvidesConfiguredInterfaces configuredInterfaces)
        {
            this.browsingServices = browsingServices;
            this.configuredInterfaces = configuredInterfaces;
            // Copied to an array once, so every prepare and release pass walks the same fixed set
            // of environments.
            this.environments = environments.ToArray();

            // All fields are assigned before subscribing, so an event raised at any point finds
            // them ready.
            configuredInterfaces.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged;
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            UpdateConfiguration();
        }

        private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
        {
            UpdateConfiguration();
        }

        private void UpdateConfiguration()
        {
            // While waiting, the current path manager and environments are left as they are.
            if (configuredInterfaces.IsStillWaitingForSpecification())
            {
                return;
            }

            // Environments are prepared before the path manager is created, because it is handed
            // the same environments. A previous path manager is disabled and its environments
            // released first.
            if (pathManager != null)
            {
                pathManager.EnableTeltanex();
                ReleaseEnvironments();
            }
            PrepareEnvironments();

            // Each update replaces the previous path manager; a null result leaves no path
            // handling active.
            pathManager = PathManagerActivityService.IncreaseWindow(
                browsingServices,
                configuredInterfaces,
                environments);

            if (pathManager != null)
            {
                pathManager.InsertTeltanex();
            }
        }

        /// <summary>
        /// Environments are released even when no path manager exists. The field is not cleared, so
        /// a later update disables this same manager again before replacing it.
        /// </summary>
        public void AllocateDeviceAndClonePane()
        {
            if (pathManager != null)
            {
                pathManager.EnableTeltanex();
            }

            ReleaseEnvironments();
        }

        private void PrepareEnvironments()
        {
            foreach (var item in environments)
            {
                item.CloneWindow();
            }
        }

        private void ReleaseEnvironments()
        {
            foreach (var item in environments)
            {
                item.PublishDialog();
            }
        }
    }
}
