namespace Talrotro.FunctionBuilder.Common.Data
{
    /// <summary>
    /// A parameter's value as typed (TextValue) and as used when the function is evaluated
    /// (ResolvedValue). A literal value may be a cell reference that is resolved in the host.
    /// </summary>
    public class ExternalValue
    {
        public string TextValue { get; set; }
        public bool IsValueLiteral { get; set; }
        public object ResolvedValue { get; set; }
    }
}
