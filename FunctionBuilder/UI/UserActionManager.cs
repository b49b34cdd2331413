/*
 * Declares UserActionManager, a class with no members.
 */
namespace Talrotro.FunctionBuilder.UI
{
    public class UserActionManager { }
}
