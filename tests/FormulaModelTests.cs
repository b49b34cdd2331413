/*
 * Checks the formula model. FbExpressionParser2 turns formula text into a token hierarchy,
 * ExpressionFormatter writes it back, and FunctionInfoBuilder and ModelRecipeHelper read or
 * rewrite that hierarchy. The shared Formula nests a BDP call in a BDH call, mixes quoted, cell,
 * numeric and name=value parameters, doubles quotes inside a string and ends with a concatenation,
 * so one round trip covers each of these.
 */
using System.Linq;
using Talrotro.FunctionBuilder.Common.Data.Recipe;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Exceptions;
using Talrotro.FunctionBuilder.MetadataDefinitions.Builders;
using Talrotro.FunctionBuilder.Model;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Model.SimpleXmlRepresentation;
using Talrotro.FunctionBuilder.UI.Parser.ExpressionParser2;
using Xunit;

public class FormulaModelTests
{
    private const string Formula = "=BDH(\"IBM US Equity\", \"PX_LAST\",B2,-5,\"Fill=P\",\"Days=\"\"W\"\"\",BDP(\"MSFT US Equity\",\"CRNCY\"))&\"!\"";

    private readonly FbExpressionParser2 _parser = new FbExpressionParser2();
    private readonly ExpressionFormatter _formatter = new ExpressionFormatter();

    [Fact]
    public void ParseThenFormatGivesTheFormulaBackInExcelAndWordForms()
    {
        var hierarchy = _parser.Parse(Formula, HostingAppEnum.Excel);

        // The Excel form keeps the leading '=', Format drops it, and a formula parsed for Word
        // without its '=' formats to the same text.
        Assert.Equal(Formula, _formatter.FormatAsExcelExpression(hierarchy));
        Assert.Equal(Formula.Substring(1), _formatter.Format(hierarchy));
        Assert.Equal(Formula.Substring(1), _formatter.Format(_parser.Parse(Formula.Substring(1), HostingAppEnum.Word)));
        // Empty input formats to empty text rather than throwing.
        Assert.Equal(string.Empty, _formatter.FormatAsExcelExpression(_parser.Parse(string.Empty, HostingAppEnum.Excel)));
    }

    [Fact]
    public void FunctionsParametersAndNestedCallsAreTokens()
    {
        var hierarchy = _parser.Parse(Formula, HostingAppEnum.Excel);
        var function = hierarchy.GetFirstFbFunctionToken();
        var parameters = function.Parameters.ToList();

        // Enumerating the hierarchy reaches the nested BDP as well as BDH, in the order they
        // appear.
        Assert.Equal(new[] { "BDH", "BDP" }, hierarchy.OfType<IFbFunctionToken>().Select(f => f.FunctionId));
        // Quoted parameters lose their outer quotes, "Fill=P" splits into ParameterId Fill and
        // value P, the doubled quotes in Days=""W"" become single quotes, and the nested BDP call
        // stays whole as its text.
        Assert.Equal(new[] { "IBM US Equity", "PX_LAST", "B2", "-5", "P", "\"W\"", "BDP(\"MSFT US Equity\",\"CRNCY\")" }, parameters.Select(p => p.Value));
        Assert.Equal(new[] { null, null, null, null, "Fill", "Days", null }, parameters.Select(p => p.ParameterId));
        // A cell-reference parameter holds exactly one value token child, whose StringValue is the
        // reference.
        Assert.Equal("B2", parameters[2].Children.OfType<IFbParameterValueToken>().Single().StringValue);
        Assert.Empty(hierarchy.Errors);
    }

    [Theory]
    [InlineData("=BDP(\"IBM US Equity\",\"PX_LAST\"")]
    [InlineData("=BDP(\"IBM US Equity,\"PX_LAST\")")]
    [InlineData("=BDP(\"IBM US Equity\"))")]
    public void UnbalancedFormulasGiveErrorsThatOnlyWordFormatKeeps(string formula)
    {
        // The three cases are a missing closing parenthesis, an unclosed string and an extra
        // closing parenthesis.
        var hierarchy = _parser.Parse(formula, HostingAppEnum.Word);

        Assert.NotEmpty(hierarchy.Errors);
        // Format still gives the text back without '=' despite the parse errors, while
        // FormatAsExcelExpression throws.
        Assert.Equal(formula.Substring(1), _formatter.Format(hierarchy));
        Assert.Throws<FormatExpressionFailedException>(() => _formatter.FormatAsExcelExpression(hierarchy));
    }

    [Fact]
    public void FormatInfoIsReadOnlyOnceSet()
    {
        var function = _parser.Parse("=BDP(\"IBM US Equity\",\"PX_LAST\")", HostingAppEnum.Word).GetFirstFbFunctionToken();
        string format = null;
        FieldDataTypeEnum dataType = 0;

        // TryGetFieldFormatInfo returns false until SetFieldFormatInfo has been called, then hands
        // back the stored format and data type.
        Assert.False(function.TryGetFieldFormatInfo(ref format, ref dataType));
        function.SetFieldFormatInfo("#,##0.00", (FieldDataTypeEnum)3);
        Assert.True(function.TryGetFieldFormatInfo(ref format, ref dataType));
        Assert.Equal("#,##0.00", format);
        Assert.Equal((FieldDataTypeEnum)3, dataType);
    }

    [Fact]
    public void FunctionInfoXmlHasTheIdAndParameterValues()
    {
        var hierarchy = _parser.Parse("=BDP(\"IBM US Equity\",\"PX_LAST\",\"EQY_FUND_CRNCY=USD\")", HostingAppEnum.Word);

        // A name=value parameter becomes a Parameter element with Id and Value attributes, and a
        // formula with no function call gives an empty Function element.
        Assert.Equal("<Function Id=\"BDP\"><Parameter Value=\"IBM US Equity\" /><Parameter Value=\"PX_LAST\" /><Parameter Id=\"EQY_FUND_CRNCY\" Value=\"USD\" /></Function>",
            new FunctionInfoBuilder().BuildFunctionInfo(hierarchy).GetXmlString());
        Assert.Equal("<Function />", new FunctionInfoBuilder().BuildFunctionInfo(_parser.Parse("=1+2", HostingAppEnum.Word)).GetXmlString());
    }

    [Fact]
    public void ARecipeRemovesTheOptionalParametersItDoesNotName()
    {
        var hierarchy = _parser.Parse("=BDH(\"IBM US Equity\",\"PX_LAST\",\"Fill=P\",\"Days=W\",\"Per=M\")", HostingAppEnum.Excel);
        var metadataHelper = new ModelMetadataHelper { Metadata = FunctionBuilderMetadataBuilder.Build() };

        // The recipe names fill and Per, and fill matches Fill regardless of case; the optional
        // Days parameter it leaves out is dropped, while the ticker and field stay.
        new ModelRecipeHelper(hierarchy, new RecipeParser().Parse("BDH: fill, Per"), metadataHelper).ApplyRecipeToTokenHierarchy();

        Assert.Equal("=BDH(\"IBM US Equity\",\"PX_LAST\",\"Fill=P\",\"Per=M\")", _formatter.FormatAsExcelExpression(hierarchy));
    }

    [Theory]
    [InlineData("")]
    [InlineData("BDH:Fill Days")]
    [InlineData(":Fill")]
    public void AMalformedRecipeIsRejected(string recipe)
    {
        // An empty recipe, names separated by a space instead of a comma, and a recipe with no
        // function name are each rejected.
        Assert.Throws<RecipeParserException>(() => new RecipeParser().Parse(recipe));
    }
}
