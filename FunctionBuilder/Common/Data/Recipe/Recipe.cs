/*
 * Turns recipe text into a function id and its allowed parameter names, throwing
 * RecipeParserException unless the whole text matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talrotro.FunctionBuilder.Common.Data.Recipe
{
    /// <summary>A function and the optional ("Name=Value") parameters it supports.</summary>
    public class Recipe
    {
        public Recipe(string functionId, IList<string> parameterIds)
        {
            FunctionId = functionId;
            ParameterIds = parameterIds;
        }

        public string FunctionId { get; }
        public IList<string> ParameterIds { get; }
    }

    /// <summary>Reads a recipe written as the function id, then optionally ':' and the parameter names separated by ',' ("BDH:Fill,Days").</summary>
    public class RecipeParser
    {
        /// <summary>
        /// Names start with a letter or underscore, then letters, digits, underscores or dots;
        /// spaces around parts are allowed, and "BDH:" or a trailing comma still matches.
        /// </summary>
        private static readonly Regex RecipePattern = new Regex(@"^\s*(?<id>[A-Za-z_][\w.]*)\s*(:(\s*(?<param>[A-Za-z_][\w.]*)\s*(,|$))*)?$");

        public Recipe Parse(string text)
        {
            // Null is matched as empty text, which fails and throws.
            var match = RecipePattern.Match(text ?? string.Empty);
            if (!match.Success)
            {
                throw new RecipeParserException($"'{text}' is not a recipe.");
            }
            // Captures keeps each repetition of the param group in order, so "BDH:Fill,Days" gives
            // BDH with Fill and Days; without ':' the list is empty.
            return new Recipe(match.Groups["id"].Value, match.Groups["param"].Captures.Cast<Capture>().Select(c => c.Value).ToList());
        }
    }

    public class RecipeParserException : Exception
    {
        public RecipeParserException(string message) : base(message)
        {
        }
    }
}
