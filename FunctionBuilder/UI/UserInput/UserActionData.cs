using Talrotro.FunctionBuilder.UI.Enumerations;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    /// <summary>Something the user did, and its text (the picked cell's reference).</summary>
    public class UserActionData
    {
        public UserActionEnum UserAction { get; set; }
        public string Text { get; set; }
    }
}
