using System;
using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.FieldsService
{
    /// <summary>A field that lookups offer.</summary>
    public class Field
    {
        public bool IsRealtime { get; set; }
    }

    public class FieldsLookupAsyncService : IStandardSetProviderAsyncService
    {
        /// <summary>Which fields the lookup offers; the host sets it.</summary>
        public Predicate<Field> FieldsFilter { get; set; }
    }
}
