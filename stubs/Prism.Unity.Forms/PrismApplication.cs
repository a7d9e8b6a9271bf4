// Stand-in for Prism.Unity.Forms' PrismApplication: the Prism application with a Unity container behind it.
using System;
using Prism.Navigation;
using Unity;
using Unity.Resolution;

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        // A field initializer runs before the base constructor, which already registers and resolves.
        readonly IUnityContainer _container = new UnityContainer();

        protected PrismApplication(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override void RegisterInstance(Type type, object instance) => _container.RegisterInstance(type, instance);

        protected override object Resolve(Type type, INavigationService navigationService) =>
            navigationService == null
                ? _container.Resolve(type)
                : _container.Resolve(type, new DependencyOverride(typeof(INavigationService), navigationService));
    }
}
