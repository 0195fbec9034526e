// Part of the stand-in for an outside OData service (see ODataServiceProgram.cs): the $filter
// subset that the OData business object sends. Field eq|ne|gt|ge|lt|le literal, contains,
// startswith and endswith (field, 'text'), and, or, not and parentheses. Literals: 'text' (''
// for '), null, true, false, numbers, and bare guids and dates (compared as text). Text compares
// ignoring case, as the databases the entities otherwise live in do.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ODataService
{
    internal static class ODataFilter
    {
        public static Func<JsonObject, bool> Parse(string filter)
        {
            Parser parser = new Parser(Tokens(filter));
            Func<JsonObject, bool> test = parser.Or();
            if (parser.Peek != null) throw new FormatException("Unexpected '" + parser.Peek + "' in $filter");
            return test;
        }

        /// <summary>
        /// Null first; numbers and booleans by value; anything else as text ignoring case.
        /// </summary>
        public static int Compare(JsonNode left, JsonNode right)
        {
            return CompareValues(Value(left), Value(right));
        }

        public static string Text(JsonNode node)
        {
            object value = Value(node);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object Value(JsonNode node)
        {
            if (node == null) return null;
            switch (node.GetValueKind())
            {
                case JsonValueKind.Null: return null;
                case JsonValueKind.String: return node.GetValue<string>();
                case JsonValueKind.Number: return node.GetValue<decimal>();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return node.ToJsonString();
            }
        }

        private static int CompareValues(object left, object right)
        {
            if (left == null || right == null) return left == null ? (right == null ? 0 : -1) : 1;
            if (left is decimal x && right is decimal y) return x.CompareTo(y);
            if (left is bool p && right is bool q) return p.CompareTo(q);
            return string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        private static object Literal(string token)
        {
            if (token.StartsWith("'")) return token.Substring(1, token.Length - 2).Replace("''", "'");
            if (token == "null") return null;
            if (token == "true" || token == "false") return token == "true";
            return decimal.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number) ? number : token;
        }

        private static List<string> Tokens(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '(' || c == ')' || c == ',')
                {
                    i++;
                }
                else if (c == '\'')
                {
                    for (i++; i < text.Length && !(text[i] == '\'' && (i + 1 == text.Length || text[i + 1] != '\'')); i += text[i] == '\'' ? 2 : 1)
                    {
                    }
                    if (i >= text.Length) throw new FormatException("Unterminated text in $filter");
                    i++;
                }
                else
                {
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "(),'".IndexOf(text[i]) < 0) i++;
                }
                tokens.Add(text.Substring(start, i - start));
            }
            return tokens;
        }

        private class Parser
        {
            private readonly List<string> tokens;
            private int at;

            public Parser(List<string> tokens)
            {
                this.tokens = tokens;
            }

            public string Peek
            {
                get { return at < tokens.Count ? tokens[at] : null; }
            }

            public Func<JsonObject, bool> Or()
            {
                Func<JsonObject, bool> left = And();
                while (Peek == "or")
                {
                    at++;
                    Func<JsonObject, bool> first = left, second = And();
                    left = row => first(row) || second(row);
                }
                return left;
            }

            private Func<JsonObject, bool> And()
            {
                Func<JsonObject, bool> left = Unary();
                while (Peek == "and")
                {
                    at++;
                    Func<JsonObject, bool> first = left, second = Unary();
                    left = row => first(row) && second(row);
                }
                return left;
            }

            private Func<JsonObject, bool> Unary()
            {
                if (Peek != "not") return Primary();
                at++;
                Func<JsonObject, bool> inner = Unary();
                return row => !inner(row);
            }

            private Func<JsonObject, bool> Primary()
            {
                if (Peek == "(")
                {
                    at++;
                    Func<JsonObject, bool> inner = Or();
                    Expect(")");
                    return inner;
                }
                string name = Next();
                if (Peek == "(")
                {
                    at++;
                    string field = Next();
                    Expect(",");
                    // Both function arguments are read as plain tokens, so a nested call such as
                    // contains(tolower(Name),'x') throws FormatException here, though OData
                    // $filter allows functions inside functions.
                    string text = Convert.ToString(Literal(Next()), CultureInfo.InvariantCulture) ?? "";
                    Expect(")");
                    switch (name)
                    {
                        case "contains": return row => (Text(row[field]) ?? "").Contains(text, StringComparison.OrdinalIgnoreCase);
                        case "startswith": return row => (Text(row[field]) ?? "").StartsWith(text, StringComparison.OrdinalIgnoreCase);
                        case "endswith": return row => (Text(row[field]) ?? "").EndsWith(text, StringComparison.OrdinalIgnoreCase);
                        default: throw new FormatException("Unknown function " + name + " in $filter");
                    }
                }
                // The field must stand left of the operator; with 'x' eq Name the quoted token is
                // taken as a field name that no row has, and a missing value is compared with the
                // text Name, instead of comparing Name with 'x' as OData does.
                string op = Next();
                object literal = Literal(Next());
                Func<JsonObject, object> value = row => Value(row[name]);
                switch (op)
                {
                    case "eq": return row => CompareValues(value(row), literal) == 0;
                    case "ne": return row => CompareValues(value(row), literal) != 0;
                    case "gt": return row => Ordered(value(row), literal, c => c > 0);
                    case "ge": return row => Ordered(value(row), literal, c => c >= 0);
                    case "lt": return row => Ordered(value(row), literal, c => c < 0);
                    case "le": return row => Ordered(value(row), literal, c => c <= 0);
                    default: throw new FormatException("Unknown operator " + op + " in $filter");
                }
            }

            /// <summary>
            /// A comparison with null holds for no row.
            /// </summary>
            private static bool Ordered(object left, object right, Func<int, bool> holds)
            {
                return left != null && right != null && holds(CompareValues(left, right));
            }

            private string Next()
            {
                if (at >= tokens.Count) throw new FormatException("$filter ends too early");
                return tokens[at++];
            }

            private void Expect(string token)
            {
                if (Next() != token) throw new FormatException("Expected " + token + " in $filter");
            }
        }
    }
}
