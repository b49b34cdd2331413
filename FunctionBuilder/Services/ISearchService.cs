/*
 * Declares an empty search service interface with no members.
 */
namespace Talrotro.FunctionBuilder.Services
{
    public interface ISearchService { }
}
