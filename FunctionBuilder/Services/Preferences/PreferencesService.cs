/*
 * Declares two empty interfaces, each with an implementing class that adds nothing.
 */
namespace Talrotro.FunctionBuilder.Services.Preferences
{
    public interface IPreferencesData { }

    public class PreferencesData : IPreferencesData { }

    public interface IPreferencesService { }

    public class PreferencesService : IPreferencesService { }
}
