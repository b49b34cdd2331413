// Stand-in for the metering server's client, ApiV3DataAdaptor (outside code): it records each
// tail it is sent as a trace line and sends nothing anywhere.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ApiV3DataAdaptor.Metering
{
    public static class ToolMetering
    {
        public static Task SendMeteringTailAsync(string version, KeyValuePair<string, string> tail)
        {
            Trace.WriteLine($"Metering {version}: {tail.Key}={tail.Value}");
            return Task.CompletedTask;
        }
    }
}
