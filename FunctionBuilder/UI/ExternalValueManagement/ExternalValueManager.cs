/*
 * Declares an empty external value manager interface and a class implementing it.
 */
namespace Talrotro.FunctionBuilder.UI.ExternalValueManagement
{
    public interface IExternalValueManager { }

    public class ExternalValueManager : IExternalValueManager { }
}
