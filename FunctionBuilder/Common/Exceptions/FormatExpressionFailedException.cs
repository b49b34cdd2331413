using System;

namespace Talrotro.FunctionBuilder.Common.Exceptions
{
    /// <summary>A token hierarchy with errors can't be formatted as an Excel expression.</summary>
    public class FormatExpressionFailedException : Exception
    {
        public FormatExpressionFailedException(string message) : base(message)
        {
        }
    }
}
