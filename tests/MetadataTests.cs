/*
 * Checks the metadata that FunctionBuilderMetadataBuilder builds: its sanity check and its
 * case-insensitive function lookup.
 */
using Talrotro.FunctionBuilder.Metadata.Elements;
using Talrotro.FunctionBuilder.MetadataDefinitions.Builders;
using Xunit;

public class MetadataTests
{
    [Fact]
    public void BuiltMetadataIsSaneAndRepeatedOrEmptyIdsAreReported()
    {
        Assert.Empty(FunctionBuilderMetadataBuilder.Build().GetSanityErrors());

        var faulty = new FunctionBuilderMetadata(new[] { new FunctionMetadata("BDP"), new FunctionMetadata("bdp"), new FunctionMetadata(" ") });

        // BDP and bdp repeat one id when case is ignored, and " " is blank, so two errors are
        // expected.
        Assert.Equal(2, faulty.GetSanityErrors().Count);
    }

    [Fact]
    public void LookupsFindKnownFunctionsAndHiddenOnesUnlessVisibleOnly()
    {
        var metadata = FunctionBuilderMetadataBuilder.Build();
        Assert.True(metadata.TryGetFunctionMetadata("bdh.1PT", out var found, false));
        found.IsVisible = false;

        Assert.True(metadata.TryGetFunctionMetadata("BDH.1pt", out _, false));
        // Lookup ignores case, and with the last argument true a function that has been made
        // hidden is not found.
        Assert.False(metadata.TryGetFunctionMetadata("BDH.1pt", out _, true));
        Assert.False(metadata.TryGetFunctionMetadata("SUM", out var unknown, false));
        // A failed lookup sets the out value to null.
        Assert.Null(unknown);
    }
}
