/*
 * Declares an empty interface and a class implementing it whose only member is a settable
 * DynamicParameterServicesEnum value.
 */
using Talrotro.FunctionBuilder.Metadata.Enumerations;

namespace Talrotro.FunctionBuilder.Services.DynamicParameter
{
    public interface IDynamicParameterService { }

    public class DynamicParameterService : IDynamicParameterService
    {
        public DynamicParameterServicesEnum DynamicParameterServiceType { get; set; }
    }
}
