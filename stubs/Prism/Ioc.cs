// Stand-in for the Prism package (Prism.Core), which no registry serves: the container
// interfaces that App.xaml.cs names, written from the calls the program makes.
using System;

namespace Prism.Ioc
{
    /// <summary>
    /// Handed to PrismApplication.RegisterTypes; the program registers nothing through it.
    /// </summary>
    public interface IContainerRegistry
    {
    }

    /// <summary>
    /// Builds objects through the application's container.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }
    }
}
