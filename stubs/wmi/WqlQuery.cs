// Stand-in for WMI (System.Management) on machines without it: parses and evaluates the WQL the library sends.

using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A parsed query: SELECT &lt;properties or *&gt; FROM &lt;class&gt; [WHERE &lt;cond&gt; [AND &lt;cond&gt;]...],
    /// where a condition is &lt;property&gt; = '&lt;literal&gt;' or &lt;property&gt; LIKE '&lt;pattern&gt;'.
    /// </summary>
    internal class WqlQuery
    {
        /// <summary>
        /// One WHERE condition; the literal is already unescaped.
        /// </summary>
        private class Condition
        {
            public string Property;
            public bool IsLike;
            public string Literal;
        }

        /// <summary>
        /// Selected property names; null means * (all of them).
        /// </summary>
        private List<string> properties;
        private string className;
        private readonly List<Condition> conditions = new List<Condition>();

        // Tokens are kept as strings; a string literal keeps its opening quote so that it cannot
        // be mistaken for a keyword or a name, and its escapes are already resolved.
        private List<string> tokens;
        private int position;
        private string text;

        /// <summary>
        /// Parses a WQL SELECT statement.
        /// </summary>
        /// <param name="queryString">WQL text.</param>
        /// <returns>The parsed query.</returns>
        /// <exception cref="FormatException">The text is not a query this stand-in understands.</exception>
        public static WqlQuery Parse(string queryString)
        {
            WqlQuery query = new WqlQuery();
            query.text = queryString ?? "";
            query.tokens = Tokenize(query.text);
            query.ParseSelect();
            return query;
        }

        /// <summary>
        /// Tells whether an instance is of the queried class and meets every condition.
        /// </summary>
        public bool Matches(RepositoryInstance instance)
        {
            if (!string.Equals(instance.ClassName, className, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            foreach (Condition condition in conditions)
            {
                object value;
                // A condition on a property the instance lacks, or holds as null, is false.
                if (!instance.Properties.TryGetValue(condition.Property, out value) || value == null)
                {
                    return false;
                }
                string valueText = Convert.ToString(value, CultureInfo.InvariantCulture);
                bool met = condition.IsLike
                    ? LikeMatches(valueText, condition.Literal)
                    : string.Equals(valueText, condition.Literal, StringComparison.OrdinalIgnoreCase);
                if (!met)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the selected properties of an instance; a selected property the instance lacks
        /// is present with a null value.
        /// </summary>
        public Dictionary<string, object> Select(RepositoryInstance instance)
        {
            if (properties == null)
            {
                return new Dictionary<string, object>(instance.Properties, StringComparer.OrdinalIgnoreCase);
            }
            Dictionary<string, object> selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in properties)
            {
                object value;
                instance.Properties.TryGetValue(name, out value);
                selected[name] = value;
            }
            return selected;
        }

        /// <summary>
        /// WQL LIKE, ignoring case: % matches any run of characters, _ any one character, and
        /// everything else itself.
        /// </summary>
        private static bool LikeMatches(string value, string pattern)
        {
            StringBuilder regex = new StringBuilder("^");
            foreach (char c in pattern)
            {
                if (c == '%')
                    regex.Append(".*");
                else if (c == '_')
                    regex.Append('.');
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            return Regex.IsMatch(value, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }

        #region Parsing

        /// <summary>
        /// Splits the text into names, the symbols * , = and string literals.
        /// </summary>
        private static List<string> Tokenize(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '*' || c == ',' || c == '=')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else if (c == '\'')
                {
                    // A literal runs to the next unescaped quote; \\ stands for a backslash and
                    // \' for a quote, as WMI.EscapeWqlValue writes them.
                    StringBuilder literal = new StringBuilder("'");
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                            throw Error(text, "string literal is not closed");
                        char l = text[i];
                        if (l == '\'')
                        {
                            i++;
                            break;
                        }
                        if (l == '\\')
                        {
                            if (i + 1 >= text.Length || (text[i + 1] != '\\' && text[i + 1] != '\''))
                                throw Error(text, "only \\\\ and \\' may follow a backslash in a string literal");
                            literal.Append(text[i + 1]);
                            i += 2;
                        }
                        else
                        {
                            literal.Append(l);
                            i++;
                        }
                    }
                    tokens.Add(literal.ToString());
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                        i++;
                    tokens.Add(text.Substring(start, i - start));
                }
                else
                {
                    throw Error(text, string.Format("unexpected character '{0}' at position {1}", c, i));
                }
            }
            return tokens;
        }

        /// <summary>
        /// SELECT &lt;properties or *&gt; FROM &lt;class&gt; [WHERE &lt;cond&gt; [AND &lt;cond&gt;]...]
        /// </summary>
        private void ParseSelect()
        {
            ExpectKeyword("SELECT");
            if (Peek() == "*")
            {
                position++;
            }
            else
            {
                properties = new List<string>();
                properties.Add(ExpectName("a property name or *"));
                while (Peek() == ",")
                {
                    position++;
                    properties.Add(ExpectName("a property name"));
                }
            }
            ExpectKeyword("FROM");
            className = ExpectName("a class name");
            if (Peek() != null)
            {
                ExpectKeyword("WHERE");
                ParseCondition();
                while (Peek() != null)
                {
                    ExpectKeyword("AND");
                    ParseCondition();
                }
            }
        }

        /// <summary>
        /// &lt;property&gt; = '&lt;literal&gt;' or &lt;property&gt; LIKE '&lt;pattern&gt;'
        /// </summary>
        private void ParseCondition()
        {
            Condition condition = new Condition();
            condition.Property = ExpectName("a property name");
            string op = Peek();
            if (op == "=")
                condition.IsLike = false;
            else if (IsKeyword(op, "LIKE"))
                condition.IsLike = true;
            else
                throw Error(text, string.Format("expected = or LIKE after {0} but found {1}", condition.Property, Describe(op)));
            position++;
            string literal = Peek();
            if (literal == null || !literal.StartsWith("'"))
                throw Error(text, string.Format("expected a quoted string after {0} but found {1}", op, Describe(literal)));
            position++;
            condition.Literal = literal.Substring(1);
            conditions.Add(condition);
        }

        private string Peek()
        {
            return position < tokens.Count ? tokens[position] : null;
        }

        private static bool IsKeyword(string token, string keyword)
        {
            return string.Equals(token, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private void ExpectKeyword(string keyword)
        {
            string token = Peek();
            if (!IsKeyword(token, keyword))
                throw Error(text, string.Format("expected {0} but found {1}", keyword, Describe(token)));
            position++;
        }

        /// <summary>
        /// Takes a name token; keywords are not names here, so "SELECT FROM x" is refused.
        /// </summary>
        private string ExpectName(string what)
        {
            string token = Peek();
            if (token == null || !(char.IsLetter(token[0]) || token[0] == '_')
                || IsKeyword(token, "SELECT") || IsKeyword(token, "FROM") || IsKeyword(token, "WHERE")
                || IsKeyword(token, "AND") || IsKeyword(token, "LIKE"))
                throw Error(text, string.Format("expected {0} but found {1}", what, Describe(token)));
            position++;
            return token;
        }

        private static string Describe(string token)
        {
            if (token == null)
                return "the end of the query";
            return token.StartsWith("'") ? "a string literal" : "'" + token + "'";
        }

        private static FormatException Error(string text, string problem)
        {
            return new FormatException(string.Format("WMI stand-in cannot parse WQL \"{0}\": {1}.", text, problem));
        }

        #endregion Parsing
    }
}
