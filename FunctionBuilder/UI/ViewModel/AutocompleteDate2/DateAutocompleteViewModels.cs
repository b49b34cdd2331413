/*
 * Declares eight classes implementing IAutocompleteViewModel, none with members. Their names match
 * the date entries and the BqrWindowEditor entry of AutocompleteDisplayEnum, though nothing here
 * maps the enum values to them.
 */
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2
{
    public class PickFromCalendarViewModel : IAutocompleteViewModel { }

    public class TypeADateViewModel : IAutocompleteViewModel { }

    public class CalendarOrFiscalPeriodViewModel : IAutocompleteViewModel { }

    public class DateRelativeToTodayViewModel : IAutocompleteViewModel { }

    public class DateRelativeToStartDateViewModel : IAutocompleteViewModel { }

    public class DateRelativeToEndDateViewModel : IAutocompleteViewModel { }

    public class DeltaDateViewModel : IAutocompleteViewModel { }

    public class BqrWindowEditorViewModel : IAutocompleteViewModel { }
}
