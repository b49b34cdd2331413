/*
 * Exposes the function metadata through a property Unity fills by injection; it is null until the
 * container sets it.
 */
using Microsoft.Practices.Unity;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    public interface IModelMetadataHelper
    {
        IFunctionBuilderMetadata Metadata { get; }
    }

    public class ModelMetadataHelper : IModelMetadataHelper
    {
        [Dependency]
        public IFunctionBuilderMetadata Metadata { get; set; }
    }
}
