namespace Talrotro.FunctionBuilder.Metadata.Data.Interfaces
{
    /// <summary>A parameter's value, and the values it stands for in the host (a range's cells).</summary>
    public interface IParameterValueData
    {
        string StringValue { get; }
        string[] ExternalValue { get; set; }
    }
}
