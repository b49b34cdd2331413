/*
 * Declares two empty interfaces, three member-less classes implementing the first and two
 * implementing the second; none has state or behaviour.
 */
namespace Talrotro.FunctionBuilder.Model.Analyzers
{
    public interface IFbFunctionAnalyzer { }

    public class FunctionAnalyzerBDH : IFbFunctionAnalyzer { }

    public class FunctionAnalyzerBTH : IFbFunctionAnalyzer { }

    public class FunctionAnalyzerBQR : IFbFunctionAnalyzer { }

    public interface IFunctionFlavorAnalyzer { }

    public class FunctionFlavorAnalyzerBdh : IFunctionFlavorAnalyzer { }

    public class FunctionFlavorAnalyzerBsrch : IFunctionFlavorAnalyzer { }
}
