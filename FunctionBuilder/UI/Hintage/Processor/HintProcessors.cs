/*
 * Declares an empty hint-processor interface and ten classes implementing it. None declares
 * members, so any of them can stand wherever an IHintProcessor is expected, and nothing here
 * chooses between them.
 */
namespace Talrotro.FunctionBuilder.UI.Hintage.Processor
{
    public interface IHintProcessor { }

    public class FunctionIdHintProcessor : IHintProcessor { }

    public class SecuritiesParameterHintProcessor : IHintProcessor { }

    public class FieldsParameterHintProcessor : IHintProcessor { }

    public class KnownParameterHintProcessor : IHintProcessor { }

    public class DateParameterHintProcessor : IHintProcessor { }

    public class OptionalParameterHintProcessor : IHintProcessor { }

    public class OptionalParameterTogglableQuoteHintProcessor : IHintProcessor { }

    public class ListlessOptionalParameterHintProcessor : IHintProcessor { }

    public class OptionalParameterIdHintProcessor : IHintProcessor { }

    public class TextBlockHintProcessor : IHintProcessor { }
}
