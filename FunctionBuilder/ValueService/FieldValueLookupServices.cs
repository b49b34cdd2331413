/*
 * Declares two lookup service interfaces and their implementations, none with members.
 */
namespace Talrotro.FunctionBuilder.ValueService
{
    public interface IFieldValueLookupService { }

    public class FieldValueLookupService : IFieldValueLookupService { }

    public interface IFieldValueLookupAsyncService { }

    public class FieldValueLookupAsyncService : IFieldValueLookupAsyncService { }
}
