/*
 * Pairs an empty interface with a member-less class that implements it.
 */
namespace Talrotro.ApiService
{
    public interface IApiService { }

    public class ApiService : IApiService { }
}
