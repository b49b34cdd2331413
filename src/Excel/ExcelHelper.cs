/*
 * Puts the check of whether a string has a valid cell-address format behind an interface,
 * delegating to ExcelAddress.IsAddressFormatValid.
 */
using Talrotro.Util;

namespace Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Excel
{
	public interface IExcelHelper
	{
		bool GetStringIsCellReference(string s);
	}

	public class ExcelHelper : IExcelHelper
    {
	    public bool GetStringIsCellReference(string s)
	    {
		    return ExcelAddress.IsAddressFormatValid(s);
	    }
    }
}
