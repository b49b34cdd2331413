namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    /// <summary>The Office application hosting the builder; Unknown until the host says.</summary>
    public enum HostingAppEnum
    {
        Unknown,
        Excel,
        Word,
        PowerPoint,
    }
}
