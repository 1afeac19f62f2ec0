namespace Tobii.EyeX.Interaction.Tray.Bootstrap
{
    using Castle.Windsor;
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;

    using Tobii.EyeX.Integration.Framework;
    using Tobii.EyeX.Integration.Framework.TestModule;

    using TestModules;

    /// <summary>
    /// Castle Windsor installer class for Tray integration tests.
    /// </summary>
    public class TrayIntegrationTestInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Creates all components needed for the tray integration tests service
        /// to execute. Being a windows installer method,
        /// this method ignores the store parameter.
        /// </summary>
        /// <param name="container">The Castle Windsor container
        /// where the components should be present.</param>
        /// <param name="store">The Castle configuration store.
        /// Not used in this installer.</param>
        /// <remarks>Order is important.</remarks>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The messenger has no lifestyle set, so all test modules that depend on it share one
            // singleton instance.
            container.Register(
                Component.For<ICommandMessenger>().ImplementedBy<CommandMessenger>());

            // All five modules register under ITestModule with unique names. Windsor rejects
            // duplicate names, and a plain Resolve returns the first one registered,
            // TrayPanelTestModule, which is why the order matters.
            container.Register(
                Component.For<ITestModule>().ImplementedBy<TrayPanelTestModule>().Named("TrayPanelTestModule"),
                Component.For<ITestModule>().ImplementedBy<TrayIconTestModule>().Named("TrayIconTestModule"),
                Component.For<ITestModule>().ImplementedBy<TrayMenuTestModule>().Named("TrayMenuTestModule"),
                Component.For<ITestModule>().ImplementedBy<TrayApplicationTestModule>().Named("TrayApplicationTestModule"),
                Component.For<ITestModule>().ImplementedBy<SoftwareUpdateTestModule>().Named("SoftwareUpdateTestModule"));
        }
    }
}
