using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>A piece of a formula; Text is the piece as written.</summary>
    public interface IFbToken
    {
        string Text { get; }
        IList<IFbToken> Children { get; }
    }

    /// <summary>The tokens of a formula, enumerated depth first.</summary>
    public interface IFbTokenHierarchy : IEnumerable<IFbToken>
    {
        HostingAppEnum Host { get; }
        IList<IFbToken> Children { get; }
        IEnumerable<IFbErrorToken> Errors { get; }
        IFbFunctionToken GetFirstFbFunctionToken();
    }

    public interface IFbFunctionToken : IFbToken
    {
        string FunctionId { get; }
        IEnumerable<IFbParameterToken> Parameters { get; }
        void SetFieldFormatInfo(string format, FieldDataTypeEnum dataType);

        /// <summary>False, leaving the arguments as they are, until format info is set.</summary>
        bool TryGetFieldFormatInfo(ref string format, ref FieldDataTypeEnum dataType);
    }

    public interface IFbParameterToken : IFbToken
    {
        /// <summary>The name of a "Name=Value" argument, else null.</summary>
        string ParameterId { get; }

        /// <summary>The argument's value, without quotes.</summary>
        string Value { get; }
    }

    public interface IFbParameterValueToken : IFbToken, IParameterValueData
    {
    }

    public interface IFbFunctionIdToken : IFbToken
    {
    }

    public interface IFbParameterIdToken : IFbToken
    {
    }

    public interface IFbTextToken : IFbToken
    {
    }

    public interface IFbLiteralToken : IFbToken
    {
    }

    /// <summary>Text that could not be parsed: an unclosed quote or parenthesis.</summary>
    public interface IFbErrorToken : IFbToken
    {
    }

    public interface IFbParameterValueOverrideToken
    {
    }

    public interface IFbTextBlockToken
    {
    }

    public interface IFbBlobToken
    {
    }
}
