/*
 * Declares a member-less interface used as a marker type.
 */
namespace Talrotro.FunctionBuilder.Metadata.Interfaces
{
    public interface IFunctionMetadataCustomFilter { }
}
