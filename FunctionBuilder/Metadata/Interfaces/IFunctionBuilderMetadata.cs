using System.Collections.Generic;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    public interface IFunctionBuilderMetadata
    {
        IList<IFunctionMetadata> Functions { get; }

        /// <summary>What is wrong with the metadata, one text a fault.</summary>
        List<string> GetSanityErrors();

        /// <summary>Finds a function by id, ignoring case; one that the host filter hid only when not visibleOnly.</summary>
        bool TryGetFunctionMetadata(string id, out IFunctionMetadata functionMetadata, bool visibleOnly);
    }
}
