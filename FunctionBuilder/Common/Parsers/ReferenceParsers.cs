/*
 * Two empty interfaces, each paired with a member-less class implementing it; none declares any
 * member.
 */
namespace Talrotro.FunctionBuilder.Common.Parsers
{
    public interface IWordBookmarkReferenceParser { }

    public class WordBookmarkReferenceParser : IWordBookmarkReferenceParser { }

    public interface IExternalValueReferenceParser { }

    public class ExternalValueReferenceParser : IExternalValueReferenceParser { }
}
