using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.UserInput;

namespace Talrotro.FunctionBuilder.UI.Events
{
    /// <summary>The builder's view has loaded; the payload is the view.</summary>
    public class UiIsLoadedEvent : CompositePresentationEvent<UserControl>
    {
    }

    /// <summary>The host's title changed; subscribers read it from the host.</summary>
    public class HostTitleChangedEvent : CompositePresentationEvent<object>
    {
    }

    public class CloseFunctionBuilderEvent : CompositePresentationEvent<object>
    {
    }

    public class PositionAndShowFunctionBuilderEvent : CompositePresentationEvent<object>
    {
    }

    public class CloseDialogEvent : CompositePresentationEvent<ShowDialogEnum>
    {
    }

    public class UserActionEvent : CompositePresentationEvent<UserActionData>
    {
    }
}
