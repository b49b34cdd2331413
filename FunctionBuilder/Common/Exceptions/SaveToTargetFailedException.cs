using System;

namespace Talrotro.FunctionBuilder.Common.Exceptions
{
    /// <summary>The target rejected the formula the builder tried to save.</summary>
    public class SaveToTargetFailedException : Exception
    {
        public SaveToTargetFailedException(string message) : base(message)
        {
        }
    }
}
