using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Elements;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.MetadataDefinitions.Builders
{
    /// <summary>The functions the builder offers, all visible until a host hides some.</summary>
    public static class FunctionBuilderMetadataBuilder
    {
        private static readonly string[] FunctionIds = { "BDP", "BDH", "BDH.1pt", "BDS", "BTH", "BQR", "BSRCH", "BQL" };

        public static IFunctionBuilderMetadata Build()
        {
            return new FunctionBuilderMetadata(FunctionIds.Select(id => new FunctionMetadata(id)));
        }
    }
}
