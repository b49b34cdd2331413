using System.Windows.Controls;
using System.Windows.Data;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Holds the builder's view; FbView shows the formula of the view model set as its DataContext.
    /// </summary>
    public class FunctionBuilderContainerView : UserControl
    {
        public FunctionBuilderContainerView()
        {
            var formula = new TextBlock();
            formula.SetBinding(TextBlock.TextProperty, new Binding("FormulaText"));
            FbView = new UserControl { Content = formula };
            Content = FbView;
        }

        public UserControl FbView { get; }
    }
}
