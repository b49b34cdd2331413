using Microsoft.Practices.Unity;

namespace Talrotro.FunctionBuilder.Metadata.Di
{
    /// <summary>The container that metadata built at start-up resolves from.</summary>
    public static class DiContainerProvider
    {
        public static IUnityContainer Container { get; set; }
    }
}
