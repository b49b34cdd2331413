/*
 * Concrete formula tokens: leaf tokens give RawText as set, while value, argument and function
 * tokens rebuild Text from their parts, so formatting a tree joins freshly made texts. Format info
 * on a function token is kept privately and reported only once set.
 */
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    public abstract class FbToken : IFbToken
    {
        /// <summary>The text of a leaf token as written.</summary>
        public string RawText { get; set; }

        public virtual string Text => RawText;

        public IList<IFbToken> Children { get; } = new List<IFbToken>();

        /// <summary>
        /// Doubles each inner quote, Excel's escape, then wraps the value: a"b gives "a""b"; null
        /// throws.
        /// </summary>
        internal static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }

    public class FbTextToken : FbToken, IFbTextToken
    {
    }

    /// <summary>A quoted string outside any argument list, quotes included.</summary>
    public class FbLiteralToken : FbToken, IFbLiteralToken
    {
    }

    public class FbErrorToken : FbToken, IFbErrorToken
    {
    }

    public class FbFunctionIdToken : FbToken, IFbFunctionIdToken
    {
    }

    public class FbParameterIdToken : FbToken, IFbParameterIdToken
    {
    }

    public class FbParameterValueToken : FbToken, IFbParameterValueToken
    {
        public string StringValue { get; set; }
        public bool IsQuoted { get; set; }
        public string[] ExternalValue { get; set; }

        /// <summary>
        /// StringValue lacks quotes; they are added back only when IsQuoted, with inner quotes
        /// doubled.
        /// </summary>
        public override string Text => IsQuoted ? Quote(StringValue) : StringValue;
    }

    /// <summary>
    /// One argument: a value token, an id and a value token for "Name=Value", or the tokens of
    /// an expression such as a nested call. Leading and Trailing keep the white space around it.
    /// </summary>
    public class FbParameterToken : FbToken, IFbParameterToken
    {
        public string Leading { get; set; } = string.Empty;
        public string Trailing { get; set; } = string.Empty;

        /// <summary>
        /// The first id token names the argument; with none the argument is positional and this is
        /// null.
        /// </summary>
        public string ParameterId => Children.OfType<IFbParameterIdToken>().FirstOrDefault()?.Text;

        /// <summary>
        /// With no value token, or one whose StringValue is null, the children's texts are joined,
        /// so a nested call gives its own text.
        /// </summary>
        public string Value => Children.OfType<IFbParameterValueToken>().FirstOrDefault()?.StringValue
                               ?? string.Concat(Children.Select(c => c.Text));

        /// <summary>
        /// A named argument is rebuilt from id and value, not its children's texts: Fill and P give
        /// "Fill=P", with Leading and Trailing outside the quotes.
        /// </summary>
        public override string Text => Leading + (ParameterId != null ? Quote(ParameterId + "=" + Value) : string.Concat(Children.Select(c => c.Text))) + Trailing;
    }

    public class FbFunctionToken : FbToken, IFbFunctionToken
    {
        private string _format;
        private FieldDataTypeEnum _dataType;
        private bool _hasFormatInfo;

        /// <summary>
        /// First() throws unless an id token is present, so Text and FunctionId need one.
        /// </summary>
        public string FunctionId => Children.OfType<IFbFunctionIdToken>().First().Text;

        public IEnumerable<IFbParameterToken> Parameters => Children.OfType<IFbParameterToken>();

        /// <summary>
        /// Arguments are joined by bare commas; any spacing comes from their Leading and Trailing.
        /// </summary>
        public override string Text => FunctionId + "(" + string.Join(",", Parameters.Select(p => p.Text)) + ")";

        public void SetFieldFormatInfo(string format, FieldDataTypeEnum dataType)
        {
            _format = format;
            _dataType = dataType;
            _hasFormatInfo = true;
        }

        public bool TryGetFieldFormatInfo(ref string format, ref FieldDataTypeEnum dataType)
        {
            if (_hasFormatInfo)
            {
                format = _format;
                dataType = _dataType;
            }
            return _hasFormatInfo;
        }
    }

    public class FbParameterValueOverrideToken : IFbParameterValueOverrideToken
    {
    }

    public class FbTextBlockToken : IFbTextBlockToken
    {
    }

    public class FbBlobToken : IFbBlobToken
    {
    }
}
