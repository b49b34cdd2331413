/*
 * Declares what the builder's view model calls on its host: SaveFunctionToTarget and
 * AbandonEditToTarget take a parsed formula, the window setup calls follow once the view has
 * loaded, and SetPreferredWindowDimensions is called again at each Initialize.
 */
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    /// <summary>What the builder asks of the application that hosts it.</summary>
    public interface IHost
    {
        void SaveFunctionToTarget(IFbTokenHierarchy tokenHierarchy);
        void AbandonEditToTarget(IFbTokenHierarchy tokenHierarchy);
        void SwitchTarget(string target);
        void StartWindowManagement(UserControl mainView);
        void SetDragHandle(UIElement uiElement);
        void SetWidthHandle(UserControl widthHandle, FrameworkElement functionBuilderView);
        void SetPreferredWindowDimensions();
    }
}
