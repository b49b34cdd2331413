/*
 * Declares a class implementing the string set-provider interface, adding no members.
 */
using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.Services.Placeholder
{
    public class PlaceholderCurveSchemaService : ISetProviderService<string> { }
}
