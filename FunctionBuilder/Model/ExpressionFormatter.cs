/*
 * Writes a token tree back as formula text by joining the Text of its top-level tokens, each
 * rebuilding its own subtree; the Excel form refuses trees with error tokens anywhere and adds the
 * leading '='.
 */
using System.Linq;
using Talrotro.FunctionBuilder.Common.Exceptions;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.Model
{
    public class ExpressionFormatter : IExpressionFormatter
    {
        public string FormatAsExcelExpression(IFbTokenHierarchy tokenHierarchy)
        {
            if (tokenHierarchy.Errors.Any())
            {
                // Every error token, at any depth, is listed in the message, separated by spaces.
                throw new FormatExpressionFailedException("The formula has errors: " + string.Join(" ", tokenHierarchy.Errors.Select(e => e.Text)));
            }
            // A formula with no tokens gives "", so the host writes nothing.
            return tokenHierarchy.Children.Any() ? "=" + Format(tokenHierarchy) : string.Empty;
        }

        /// <summary>Errors are written as they were typed.</summary>
        public string Format(IFbTokenHierarchy tokenHierarchy)
        {
            return string.Concat(tokenHierarchy.Children.Select(t => t.Text));
        }
    }
}
