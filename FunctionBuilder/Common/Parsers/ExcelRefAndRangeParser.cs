/*
 * Tells whether text is an Excel address, or a workbook name whose stored value is one, looking
 * names up in the injected literal-value dictionary.
 */
using Microsoft.Practices.Unity;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.Util;

namespace Talrotro.FunctionBuilder.Common.Parsers
{
    public interface IExcelRefAndRangeParser
    {
        bool TryGetIsRange(string text, out string lookupValue);
        bool TryGetIsExcelAddress(string text, out ExcelAddress excelAddress);
    }

    public class ExcelRefAndRangeParser : IExcelRefAndRangeParser
    {
        /// <summary>
        /// Filled by Unity property injection; TryGetIsRange reads it, so it must be set before
        /// that call.
        /// </summary>
        [Dependency]
        public ILiteralValueConcurrentDictionary LiteralValueDictionary { get; set; }

        /// <summary>True when text is a workbook name whose value is an address; lookupValue is that address.</summary>
        public bool TryGetIsRange(string text, out string lookupValue)
        {
            // Names match in any case; an unknown name, or one whose value is not an address,
            // gives false.
            if (text != null && LiteralValueDictionary.TryGetValue(text, out var value) && ExcelAddress.IsAddressFormatValid(value))
            {
                lookupValue = value;
                return true;
            }
            lookupValue = null;
            return false;
        }

        public bool TryGetIsExcelAddress(string text, out ExcelAddress excelAddress)
        {
            // The out value is null exactly when false is returned.
            excelAddress = ExcelAddress.IsAddressFormatValid(text) ? new ExcelAddress(text) : null;
            return excelAddress != null;
        }
    }
}
