/*
 * Declares member-less types only: four classes implementing the set-provider async service
 * marker, and two empty interfaces each paired with a class implementing it; none holds state or
 * logic.
 */
using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.FieldsService
{
    public class FieldOverridesLookupAsyncService : IStandardSetProviderAsyncService { }

    public class UdFieldsLookupAsyncService : IStandardSetProviderAsyncService { }

    public class SWPMFieldsLookupAsyncService : IStandardSetProviderAsyncService { }

    public class ViaFieldsAsyncService : IStandardSetProviderAsyncService { }

    public interface IFieldLookupAsyncService { }

    public class FieldLookupAsyncService : IFieldLookupAsyncService { }

    public interface IFieldOverridesLookupService { }

    public class FieldOverridesLookupService : IFieldOverridesLookupService { }
}
