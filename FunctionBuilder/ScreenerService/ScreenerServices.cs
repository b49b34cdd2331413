/*
 * Two services with no logic; the criteria service only holds a settable reference to the screener
 * service.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common;

namespace ScreenerService
{
    public class ScreenerAsyncService : IStandardSetProviderAsyncService { }

    public class ScreenerCriteriaAsyncService : IAsyncService<int, IEnumerable<string>>
    {
        public ScreenerAsyncService ScreenerAsyncService { get; set; }
    }
}
