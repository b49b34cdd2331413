/*
 * Declares an empty UI automation helper interface and a class implementing it.
 */
namespace Talrotro.FunctionBuilder.UI.Helpers
{
    public interface IUiAutomationHelper { }

    public class UiAutomationHelper : IUiAutomationHelper { }
}
