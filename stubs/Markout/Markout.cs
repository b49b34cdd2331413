// Stand-in for the Markout library (outside code): the types the host registers, and no more.
namespace Markout.Input.Interfaces
{
    public interface IExternalTagResolver
    {
    }
}

namespace Markout.Input.Parser
{
    public class MarkoutParser
    {
    }
}

namespace Markout.Output.Inlines
{
    public class MarkoutRenderer
    {
    }
}
