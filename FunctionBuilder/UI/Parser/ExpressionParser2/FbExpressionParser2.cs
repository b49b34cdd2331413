/*
 * Turns formula text into a token hierarchy. ParseItems scans text left to right into plain runs,
 * quoted literals, calls and bracketed groups. ParseFunction cuts a call's argument text at
 * top-level commas, and ParseParameter turns each piece into a parameter token, calling ParseItems
 * again for nested content. ClosingQuote and ClosingParenthesis find the matching delimiters for
 * all three. Apart from the static regex, no state outlives a call.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Parsers;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.UI.Parser.ExpressionParser2
{
    /// <summary>
    /// Parses a formula into text, quoted literals and function calls with their arguments. A
    /// quoted "Name=Value" argument becomes a parameter id and a value. An unclosed quote or
    /// parenthesis makes the rest of the text an error token.
    /// </summary>
    public class FbExpressionParser2 : IExpressionParser
    {
        /// <summary>
        /// The name starts with an ASCII letter or underscore and goes on with word characters or
        /// dots, and Singleline lets the value span line breaks: Dir=V gives Dir and V.
        /// </summary>
        private static readonly Regex NameValuePattern = new Regex(@"^([A-Za-z_][\w.]*)=(.*)$", RegexOptions.Singleline);

        public IFbTokenHierarchy Parse(string text, HostingAppEnum host)
        {
            var hierarchy = new FbTokenHierarchy { Host = host };
            string body = text ?? string.Empty;
            // Only one equals sign is dropped, so ==1 parses as the text =1.
            if (body.StartsWith("="))
            {
                body = body.Substring(1);
            }
            ParseItems(body).ForEach(hierarchy.Children.Add);
            return hierarchy;
        }

        private static List<IFbToken> ParseItems(string text)
        {
            var tokens = new List<IFbToken>();
            var plain = new StringBuilder();
            // Runs of ordinary characters become one text token, which is flushed before any other
            // token is added so that order is kept.
            void FlushPlain()
            {
                if (plain.Length > 0)
                {
                    tokens.Add(new FbTextToken { RawText = plain.ToString() });
                    plain.Clear();
                }
            }

            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                // A name, dots included, is a call only when an opening parenthesis follows it at
                // once, so SUM ( stays plain text.
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                    {
                        i++;
                    }
                    if (i == text.Length || text[i] != '(')
                    {
                        plain.Append(text, start, i - start);
                        continue;
                    }
                }

                // After a name this test sees the parenthesis rather than c, so calls pass on;
                // otherwise anything but a quote or a parenthesis is plain.
                if (c != '"' && text[i] != '(' && c != ')')
                {
                    plain.Append(c);
                    i++;
                    continue;
                }

                // A closing parenthesis that reaches this point has no opener, so it is treated as
                // unmatched.
                int end = c == '"' ? ClosingQuote(text, i) : c == ')' ? -1 : ClosingParenthesis(text, i);
                FlushPlain();
                if (end < 0)
                {
                    // The rest becomes one error token and scanning stops: x F(1 gives the text "x
                    // " and the error "F(1".
                    tokens.Add(new FbErrorToken { RawText = text.Substring(start) });
                    return tokens;
                }
                if (c == '"')
                {
                    tokens.Add(new FbLiteralToken { RawText = text.Substring(start, end - start + 1) });
                }
                else if (start < i)
                {
                    tokens.Add(ParseFunction(text.Substring(start, i - start), text.Substring(i + 1, end - i - 1)));
                }
                else
                {
                    // A bare group gives "(", then its parsed inside, then a ")" left in plain so
                    // it joins whatever follows: (1+2)*3 gives the texts "(", "1+2" and ")*3".
                    tokens.Add(new FbTextToken { RawText = "(" });
                    tokens.AddRange(ParseItems(text.Substring(i + 1, end - i - 1)));
                    plain.Append(')');
                }
                i = end + 1;
            }
            FlushPlain();
            return tokens;
        }

        private static FbFunctionToken ParseFunction(string functionId, string arguments)
        {
            var function = new FbFunctionToken();
            function.Children.Add(new FbFunctionIdToken { RawText = functionId });
            // F() has only its id, while F(,) gets two parameters with empty values.
            if (arguments.Length == 0)
            {
                return function;
            }

            int depth = 0, start = 0;
            for (int i = 0; i < arguments.Length; i++)
            {
                // Quoted spans are skipped whole. This text was cut by ClosingParenthesis, which
                // skips quotes the same way, so each quote here closes.
                if (arguments[i] == '"')
                {
                    i = ClosingQuote(arguments, i);
                }
                else if (arguments[i] == '(')
                {
                    depth++;
                }
                else if (arguments[i] == ')')
                {
                    depth--;
                }
                else if (arguments[i] == ',' && depth == 0)
                {
                    // Only top-level commas split, so F(G(1,2),3) has the arguments G(1,2) and 3.
                    function.Children.Add(ParseParameter(arguments.Substring(start, i - start)));
                    start = i + 1;
                }
            }
            function.Children.Add(ParseParameter(arguments.Substring(start)));
            return function;
        }

        private static FbParameterToken ParseParameter(string argument)
        {
            string core = argument.Trim();
            // Whitespace is kept apart from the value: " 10 " gives Leading " ", the value 10 and
            // Trailing " ".
            var parameter = new FbParameterToken
            {
                Leading = argument.Substring(0, argument.Length - argument.TrimStart().Length),
                Trailing = argument.Substring(argument.TrimEnd().Length),
            };

            // Only a single quoted string spanning the whole argument takes this path; "a" & "b"
            // closes early and is parsed as items below.
            if (core.Length >= 2 && core[0] == '"' && ClosingQuote(core, 0) == core.Length - 1)
            {
                string content = core.Substring(1, core.Length - 2).Replace("\"\"", "\"");
                var nameValue = NameValuePattern.Match(content);
                // Name=value content becomes an id and a value without IsQuoted; any other
                // content, such as =5 with no name, stays one quoted value.
                if (nameValue.Success)
                {
                    parameter.Children.Add(new FbParameterIdToken { RawText = nameValue.Groups[1].Value });
                    parameter.Children.Add(new FbParameterValueToken { StringValue = nameValue.Groups[2].Value });
                }
                else
                {
                    parameter.Children.Add(new FbParameterValueToken { StringValue = content, IsQuoted = true });
                }
                return parameter;
            }

            var items = ParseItems(core);
            // Empty or plain text such as 10 or A1 becomes one value holding the trimmed text,
            // while calls, literals, groups or errors stay as child tokens.
            if (items.Count == 0 || (items.Count == 1 && items[0] is FbTextToken))
            {
                parameter.Children.Add(new FbParameterValueToken { StringValue = core });
            }
            else
            {
                items.ForEach(parameter.Children.Add);
            }
            return parameter;
        }

        /// <summary>The index of the quote closing the one at start ("" stays inside), or -1.</summary>
        private static int ClosingQuote(string text, int start)
        {
            for (int i = start + 1; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    // A doubled quote is an escaped one: in "a""b" the quotes at indexes 2 and 3
                    // are passed over and 5 is returned.
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        i++;
                        continue;
                    }
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The index of the parenthesis closing the one at start, or -1.</summary>
        private static int ClosingParenthesis(string text, int start)
        {
            int depth = 0;
            // The parenthesis at start raises depth to 1, and the match is the one that brings it
            // back to 0.
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    i = ClosingQuote(text, i);
                    // An unclosed quote leaves the parenthesis unmatched too.
                    if (i < 0)
                    {
                        return -1;
                    }
                }
                else if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
