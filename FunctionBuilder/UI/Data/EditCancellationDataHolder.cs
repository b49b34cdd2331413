/*
 * Declares a class with no members, so it holds no data.
 */
namespace Talrotro.FunctionBuilder.UI.Data
{
    public class EditCancellationDataHolder { }
}
