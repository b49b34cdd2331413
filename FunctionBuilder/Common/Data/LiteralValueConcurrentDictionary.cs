using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Talrotro.FunctionBuilder.Common.Data
{
    public interface ILiteralValueConcurrentDictionary
    {
        bool TryGetValue(string key, out string value);
        void SetFrom(IDictionary<string, string> dictionary);
    }

    /// <summary>
    /// Names (workbook names in Excel, external values in Word) to their values. Names are
    /// compared ignoring case, as Excel compares them.
    /// </summary>
    public class LiteralValueConcurrentDictionary : ConcurrentDictionary<string, string>, ILiteralValueConcurrentDictionary
    {
        public LiteralValueConcurrentDictionary() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        /// <summary>Replaces every entry with those of the dictionary.</summary>
        public void SetFrom(IDictionary<string, string> dictionary)
        {
            Clear();
            foreach (var entry in dictionary)
            {
                this[entry.Key] = entry.Value;
            }
        }
    }
}
