namespace Talrotro.FunctionBuilder.Common.Enumerations
{
    /// <summary>
    /// How the builder's window is handled: by this plug-in's window management (Enable, the
    /// default), by it without resizing (Disable), or by the hosting service alone (Native).
    /// </summary>
    public enum WindowHandlingEnum
    {
        Enable,
        Disable,
        Native,
    }
}
