/*
 * Holds a function's fixed id and a settable visibility flag that starts true.
 */
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Elements
{
    public class FunctionMetadata : IFunctionMetadata
    {
        public FunctionMetadata(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public bool IsVisible { get; set; } = true;
    }
}
