/*
 * Declares two empty interfaces, each with an implementing class that adds nothing.
 */
namespace Talrotro.FunctionBuilder.UI.Hintage
{
    public interface IHintManager { }

    public class HintManager : IHintManager { }

    public interface IHintViewModel { }

    public class HintViewModel : IHintViewModel { }
}
