namespace Talrotro.FunctionBuilder.Services.Metadata
{
    /// <summary>Keeps the path of the file its set comes from.</summary>
    public class DefaultFieldsService
    {
        public DefaultFieldsService(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
