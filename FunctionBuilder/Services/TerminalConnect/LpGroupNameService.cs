/*
 * Declares a class implementing the asynchronous standard set-provider interface, adding no
 * members.
 */
using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.Services.TerminalConnect
{
    public class LpGroupNameService : IStandardSetProviderAsyncService { }
}
