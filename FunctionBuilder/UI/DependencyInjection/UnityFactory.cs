using Microsoft.Practices.Unity;

namespace Talrotro.FunctionBuilder.UI.DependencyInjection
{
    public interface IUnityFactory
    {
        /// <summary>Registers TTo under the name; with no lifetime manager each resolve makes a new one.</summary>
        void Register<TFrom, TTo>(string name, LifetimeManager lifetimeManager = null) where TTo : TFrom;
    }

    public class UnityFactory : IUnityFactory
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public void Register<TFrom, TTo>(string name, LifetimeManager lifetimeManager = null) where TTo : TFrom
        {
            Container.RegisterType<TFrom, TTo>(name, lifetimeManager ?? new TransientLifetimeManager());
        }
    }
}
