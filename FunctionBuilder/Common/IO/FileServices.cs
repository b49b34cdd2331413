namespace Talrotro.FunctionBuilder.Common.IO
{
    public interface IBlpApiPathConverter { }

    public class BlpApiPathConverter : IBlpApiPathConverter { }

    /// <summary>Keeps the path of the file its set comes from.</summary>
    public class CalendarCodesFromFileService : ISetProviderService<string>
    {
        public CalendarCodesFromFileService(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    /// <summary>Keeps the path of the file its set comes from.</summary>
    public class CurrencyCodesFromFileService : ISetProviderService<string>
    {
        public CurrencyCodesFromFileService(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    /// <summary>Keeps the path of the file its set comes from.</summary>
    public class RealtimeFieldsFromFileService : ISetProviderService<string>
    {
        public RealtimeFieldsFromFileService(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
