namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    /// <summary>The data type stored with a field's format; Word passes it by name.</summary>
    public enum FieldDataTypeEnum
    {
    }
}
