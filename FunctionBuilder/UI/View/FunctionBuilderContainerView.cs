using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Talrotro.FunctionBuilder.UI.ViewModel;

namespace Talrotro.FunctionBuilder.UI.View
{
    /// <summary>
    /// Shows the host's title (the DataContext here) above FbView, which edits the formula of the
    /// builder's view model set as its DataContext: Enter saves, Escape cancels, and a reference
    /// picked in Excel goes into the formula.
    /// </summary>
    public class FunctionBuilderContainerView : UserControl
    {
        private readonly TextBox _formula;

        public FunctionBuilderContainerView()
        {
            var title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            _formula = new TextBox { MinWidth = 400 };
            _formula.SetBinding(TextBox.TextProperty, new Binding("FormulaText") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            _formula.PreviewKeyDown += OnFormulaKeyDown;
            var error = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };
            error.SetBinding(TextBlock.TextProperty, new Binding("ErrorText"));
            FbView = new UserControl { Content = new StackPanel { Children = { _formula, error } } };
            FbView.DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is FunctionBuilderViewModel viewModel)
                {
                    viewModel.ExcelReferencePicked += ReplaceWithExcelReference;
                }
            };
            Content = new StackPanel { Children = { title, FbView } };
        }

        public UserControl FbView { get; }

        private void OnFormulaKeyDown(object sender, KeyEventArgs e)
        {
            if (FbView.DataContext is FunctionBuilderViewModel viewModel && (e.Key == Key.Enter || e.Key == Key.Escape))
            {
                e.Handled = true;
                if (e.Key == Key.Enter)
                {
                    viewModel.Save();
                }
                else
                {
                    viewModel.Cancel();
                }
            }
        }

        /// <summary>The reference replaces the selected text, or goes in at the caret, and stays selected, so the next pick replaces it.</summary>
        private void ReplaceWithExcelReference(string reference)
        {
            _formula.SelectedText = reference;
        }
    }
}
