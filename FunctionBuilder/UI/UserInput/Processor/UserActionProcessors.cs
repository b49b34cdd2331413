/*
 * Declares an abstract BaseUserActionProcessor with no members and
 * BDHFieldsParameterTokenProcessor deriving from it. The other classes, from AbandonEditToTarget
 * to UpdatePunctuation, derive from object only and declare no members.
 */
namespace Talrotro.FunctionBuilder.UI.UserInput.Processor
{
    public abstract class BaseUserActionProcessor { }

    /// <summary>
    /// The only class here that a BaseUserActionProcessor reference can hold.
    /// </summary>
    public class BDHFieldsParameterTokenProcessor : BaseUserActionProcessor { }

    /// <summary>
    /// Some of these types share names with methods of IHost and FunctionBuilderViewModel, such as
    /// SaveFunctionToTarget, AbandonEditToTarget and Initialize, but those methods do not use them.
    /// </summary>
    public class AbandonEditToTarget { }

    public class AdjustTokenHierarchy { }

    public class AutocompleteNavigateDown { }

    public class AutocompleteNavigateUp { }

    public class AutocompleteSelect { }

    public class AutocompleteSelectParameterId { }

    public class CancelEdit { }

    public class CloseNestedFunctionBuilders { }

    public class CycleDisplayMode { }

    public class Delete { }

    public class EditFunctionId { }

    public class EditTokenValue { }

    public class EnableSpecialKeys { }

    public class EnterInEdit { }

    public class EscapeInEdit { }

    public class ExcelF4Function { }

    public class ExitFunctionBuilder { }

    public class FinalProcessing { }

    public class FixupTypeDateInFieldInBDH { }

    public class IfOtherToken { }

    public class Initialize { }

    public class ReplaceWithExcelReference { }

    public class SaveFunctionToTarget { }

    public class SelectFirstChild { }

    public class SelectOriginatingToken { }

    public class SetInterlockedParameters { }

    public class ShowFunctionHelp { }

    public class ShowHelp { }

    public class SplitOrRejoin { }

    public class TerminateEdit { }

    public class TerminateFunctionIdEdit { }

    public class ToggleAutocomplete { }

    public class ToggleInsideAutocomplete { }

    public class ToggleQuote { }

    public class ToggleShowMore { }

    public class UpdateAutocomplete { }

    public class UpdatePunctuation { }
}
