/*
 * Declares a member-less class implementing the custom filter marker interface.
 */
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.MetadataDefinitions.CustomFilters
{
    public class BDHIntradayTickCustomFieldFilter : IFunctionMetadataCustomFilter { }
}
