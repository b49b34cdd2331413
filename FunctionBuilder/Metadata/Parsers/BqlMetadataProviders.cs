/*
 * Two providers implement an empty interface and only keep what they are given: one a file path,
 * the other a bundle's name, version and file name.
 */
namespace Talrotro.FunctionBuilder.Metadata.Parsers
{
    public interface IBqlMetadataProvider { }

    /// <summary>Keeps the path of the file its set comes from.</summary>
    public class BqlMetadataFileProvider : IBqlMetadataProvider
    {
        public BqlMetadataFileProvider(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    public class BqlMetadataRPlusBundleProvider : IBqlMetadataProvider
    {
        public BqlMetadataRPlusBundleProvider(string bundleName, int bundleVersion, string fileName)
        {
            BundleName = bundleName;
            // The version is kept as given, with no range check.
            BundleVersion = bundleVersion;
            FileName = fileName;
        }

        public string BundleName { get; }
        public int BundleVersion { get; }
        public string FileName { get; }
    }
}
