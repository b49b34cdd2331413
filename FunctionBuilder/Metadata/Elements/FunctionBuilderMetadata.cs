/*
 * Holds the function metadata list and finds functions by id ignoring case; GetSanityErrors
 * reports blank ids and ids used more than once, also ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.Metadata.Elements
{
    public class FunctionBuilderMetadata : IFunctionBuilderMetadata
    {
        public FunctionBuilderMetadata(IEnumerable<IFunctionMetadata> functions)
        {
            Functions = functions.ToList();
        }

        public IList<IFunctionMetadata> Functions { get; }

        public List<string> GetSanityErrors()
        {
            // One text per blank id, so three blank ids give three identical texts.
            var errors = Functions.Where(f => string.IsNullOrWhiteSpace(f.Id))
                .Select(f => "A function has an empty id.")
                .ToList();
            // "BDH" and "bdh" share a group and give one error, named with the first one's
            // spelling.
            errors.AddRange(Functions.Where(f => !string.IsNullOrWhiteSpace(f.Id))
                .GroupBy(f => f.Id, StringComparer.InvariantCultureIgnoreCase)
                .Where(g => g.Count() > 1)
                .Select(g => $"The function id {g.Key} is repeated."));
            return errors;
        }

        public bool TryGetFunctionMetadata(string id, out IFunctionMetadata functionMetadata, bool visibleOnly)
        {
            // First match wins: with repeated ids and visibleOnly set, a hidden first one is
            // passed over for a later visible one.
            functionMetadata = Functions.FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.InvariantCultureIgnoreCase)
                                                            && (!visibleOnly || f.IsVisible));
            return functionMetadata != null;
        }
    }
}
