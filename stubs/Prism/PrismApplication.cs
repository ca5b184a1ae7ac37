// Stand-in for the Prism package (Prism.Unity / Prism.Wpf), which no registry serves: the
// application base class of App, written from what App.xaml.cs relies on. Objects are built by
// the Unity container (the served Unity package).
using System;
using System.Windows;
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// On start-up: RegisterTypes, then CreateShell; the shell becomes MainWindow and is shown.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        /// <summary>
        /// The container that builds the shell and whatever it asks for.
        /// </summary>
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainerExtension(new UnityContainer());
            Container = container;
            RegisterTypes(container);

            var shell = CreateShell();
            if (shell != null)
            {
                MainWindow = shell;
                shell.Show();
            }
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// Hands registration and resolution on to a Unity container.
    /// </summary>
    internal sealed class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer _container;

        public UnityContainerExtension(IUnityContainer container)
        {
            _container = container;
        }

        public object Resolve(Type type)
        {
            return _container.Resolve(type, null);
        }
    }
}
