/*
 * Reads on/off switches as values under one per-user registry key, opening the key again on each
 * call so a changed value takes effect at once.
 */
using Microsoft.Win32;

namespace Talrotro.FunctionBuilder.Common.ApiSettings
{
    /// <summary>Switches read from the current user's registry; a missing one is off.</summary>
    public static class ApiRegistrySettings
    {
        private const string KeyPath = @"Software\Talrotro\FunctionBuilder";

        public static bool IsEnabledForBundledMetadata()
        {
            return IsSet("EnableBundledMetadata");
        }

        public static bool IsDisabledForDynamicBFxImplied()
        {
            return IsSet("DisableDynamicBFxImplied");
        }

        private static bool IsSet(string valueName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                // Only a nonzero int counts as on; a missing key or value, or one stored as text,
                // reads as off.
                return key?.GetValue(valueName) is int value && value != 0;
            }
        }
    }
}
