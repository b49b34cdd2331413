/*
 * Declares member-less classes only: eight implement ISearchService and three the set-provider
 * async service marker. None has state or behaviour of its own, so each stands only as a distinct
 * type.
 */
using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.Services.Bql
{
    public class BqlFieldsService : ISearchService { }

    public class BChainFieldsService : ISearchService { }

    public class BqlParametersService : ISearchService { }

    public class BqlRelationalOperatorsService : ISearchService { }

    public class BqlLogicalOperatorsService : ISearchService { }

    public class BqlEqualityValuesService : ISearchService { }

    public class BqlDefaultValuesService : ISearchService { }

    public class BqlEnumeratedFieldValueService : ISearchService { }

    public class BChainFieldsLookupAsyncService : IStandardSetProviderAsyncService { }

    public class BqlFieldsLookupAsyncService : IStandardSetProviderAsyncService { }

    public class BqlFieldOverridesLookupAsyncService : IStandardSetProviderAsyncService { }
}
