/*
 * Reduces a formula to XML naming its first function and each argument's value, and returns it
 * wrapped so it can be read as one unindented string.
 */
using System.Xml.Linq;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.Model.SimpleXmlRepresentation
{
    public class FunctionInfoBuilder
    {
        /// <summary>The first function of the formula, its id and its arguments' values.</summary>
        public FunctionInfo BuildFunctionInfo(IFbTokenHierarchy tokenHierarchy)
        {
            var element = new XElement("Function");
            var function = tokenHierarchy.GetFirstFbFunctionToken();
            // Without a function token the result is a bare Function element with no attributes.
            if (function != null)
            {
                element.Add(new XAttribute("Id", function.FunctionId));
                foreach (var parameter in function.Parameters)
                {
                    var parameterElement = new XElement("Parameter");
                    // Only named arguments get an Id; positional ones carry just their value, in
                    // argument order.
                    if (parameter.ParameterId != null)
                    {
                        parameterElement.Add(new XAttribute("Id", parameter.ParameterId));
                    }
                    // XAttribute escapes characters such as quotes, '<' and '&' when the element
                    // is written.
                    parameterElement.Add(new XAttribute("Value", parameter.Value));
                    element.Add(parameterElement);
                }
            }
            return new FunctionInfo(element);
        }
    }

    public class FunctionInfo
    {
        private readonly XElement _element;

        public FunctionInfo(XElement element)
        {
            _element = element;
        }

        public string GetXmlString()
        {
            return _element.ToString(SaveOptions.DisableFormatting);
        }
    }
}
