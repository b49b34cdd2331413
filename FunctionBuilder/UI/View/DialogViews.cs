/*
 * Declares four WPF UserControl subclasses that add no content or members.
 */
using System.Windows.Controls;

namespace Talrotro.FunctionBuilder.UI.View
{
    public class BrowserView : UserControl { }

    public class CalendarView : UserControl { }

    public class DateSelectionView : UserControl { }

    public class UserPreferencesView : UserControl { }
}
