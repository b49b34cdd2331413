namespace Talrotro.FunctionBuilder.Metadata.Elements.Interfaces
{
    public interface IFunctionMetadata
    {
        string Id { get; }

        /// <summary>Whether the builder offers the function in this host.</summary>
        bool IsVisible { get; set; }
    }
}
