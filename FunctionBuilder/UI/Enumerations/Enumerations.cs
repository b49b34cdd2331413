/*
 * Defines four enums: autocomplete display kinds, a filter UI kind, the close request carried by
 * CloseDialogEvent, and the Excel cell-selection action that FunctionBuilderViewModel acts on.
 */
namespace Talrotro.FunctionBuilder.UI.Enumerations
{
    public enum AutocompleteDisplayEnum { List, PickFromCalendar, TypeADate, CalendarOrFiscalPeriod, DateRelativeToToday, DateRelativeToStartDate, DateRelativeToEndDate, DeltaDate, FieldList, FunctionList, DerivativeIdentifier, BqrWindowEditor, BChainPredicate }

    public enum AutocompleteFilterUiEnum { ParameterId }

    public enum ShowDialogEnum { CloseDialog }

    public enum UserActionEnum { ExcelCellSelectionChanged }
}
