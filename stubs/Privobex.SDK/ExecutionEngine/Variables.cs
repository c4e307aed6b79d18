// Stand-in for the maker's SDK: Privobex.ExecutionEngine.Variables (IVariableEvaluationContext, ProcessedString, Predicate; written from their callers in src/).
using System.Text;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine.Variables;

public interface IVariableEvaluationContext
{
    RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName);
    RuntimeValue? TryEvaluateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments);
    Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments);
}

/// <summary>
/// A string with variable references: $Name, ${Name}, @Name, %Name, $Func(arg, ...), list literals
/// @(a, b) and map literals %(key: value, ...); a backtick escapes the next character. A string that
/// is one @ or % reference or literal evaluates to that list or map.
/// </summary>
public sealed class ProcessedString
{
    private readonly List<object> parts;

    private ProcessedString(List<object> parts) => this.parts = parts;

    public static ProcessedString Parse(string? text)
    {
        int pos = 0;
        return new ProcessedString(ParseParts(text ?? string.Empty, ref pos, null));
    }

    public async Task<RuntimeValue> EvaluateValueAsync(IVariableEvaluationContext context)
    {
        if (this.parts.Count == 1 && this.parts[0] is Reference only && only.Type != RuntimeValueType.Scalar)
            return await only.EvaluateAsync(context).ConfigureAwait(false);
        if (this.parts.Count == 1 && this.parts[0] is Literal literal)
            return await literal.EvaluateAsync(context).ConfigureAwait(false);

        var text = new StringBuilder();
        foreach (var part in this.parts)
        {
            text.Append(part switch
            {
                Reference r => (await r.EvaluateAsync(context).ConfigureAwait(false)).AsString(),
                Literal l => (await l.EvaluateAsync(context).ConfigureAwait(false)).AsString(),
                _ => (string)part
            });
        }
        return new RuntimeValue(text.ToString());
    }

    // Reads literal text and references until the end, or (inside function arguments) until an
    // unnested ',' or ')' that is left at pos.
    private static List<object> ParseParts(string s, ref int pos, char[]? stops)
    {
        var parts = new List<object>();
        var literal = new StringBuilder();
        int depth = 0;
        while (pos < s.Length)
        {
            char c = s[pos];
            if (stops != null && depth == 0 && stops.Contains(c))
                break;
            if (c == '`' && pos + 1 < s.Length)
            {
                literal.Append(s[pos + 1]);
                pos += 2;
                continue;
            }
            if ((c == '@' || c == '%') && pos + 1 < s.Length && s[pos + 1] == '(')
            {
                if (literal.Length > 0)
                    parts.Add(literal.ToString());
                literal.Clear();
                parts.Add(ParseLiteral(s, ref pos));
                continue;
            }
            if ((c == '$' || c == '@' || c == '%') && TryParseReference(s, ref pos, out var reference))
            {
                if (literal.Length > 0)
                    parts.Add(literal.ToString());
                literal.Clear();
                parts.Add(reference);
                continue;
            }
            if (c == '(') depth++;
            else if (c == ')') depth--;
            literal.Append(c);
            pos++;
        }
        if (literal.Length > 0)
            parts.Add(literal.ToString());
        return parts;
    }

    private static bool TryParseReference(string s, ref int pos, out Reference reference)
    {
        reference = null!;
        var type = s[pos] switch { '@' => RuntimeValueType.Vector, '%' => RuntimeValueType.Map, _ => RuntimeValueType.Scalar };
        int i = pos + 1;
        bool braced = i < s.Length && s[i] == '{';
        if (braced)
            i++;
        int start = i;
        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '-' || (braced && s[i] == '.')))
            i++;
        if (i == start || (!char.IsLetter(s[start]) && s[start] != '_'))
            return false;
        var name = s[start..i];
        if (braced)
        {
            if (i >= s.Length || s[i] != '}')
                return false;
            i++;
        }

        List<List<object>>? args = null;
        if (i < s.Length && s[i] == '(')
        {
            args = [];
            i++;
            while (true)
            {
                var arg = ParseParts(s, ref i, [',', ')']);
                if (i >= s.Length)
                    throw new FormatException("Unterminated function call: " + s[pos..]);
                if (arg.Count > 0 || s[i] == ',' || args.Count > 0)
                    args.Add(Trim(arg));
                if (s[i++] == ')')
                    break;
            }
        }

        reference = new Reference(new RuntimeVariableName(name, type), args);
        pos = i;
        return true;
    }

    private static List<object> Trim(List<object> parts)
    {
        if (parts.Count > 0 && parts[0] is string first)
            parts[0] = first.TrimStart();
        if (parts.Count > 0 && parts[^1] is string last)
            parts[^1] = last.TrimEnd();
        parts.RemoveAll(p => p is "");
        return parts;
    }

    // Reads @(item, ...) or %(key: value, ...) starting at pos; items and values are processed
    // strings (trimmed), and a trailing comma is allowed.
    private static Literal ParseLiteral(string s, ref int pos)
    {
        int start = pos;
        bool isMap = s[pos] == '%';
        pos += 2;
        var entries = new List<(string? Key, List<object> Value)>();
        while (true)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
            if (pos >= s.Length)
                throw new FormatException("Unterminated literal: " + s[start..]);
            if (s[pos] == ')')
            {
                pos++;
                break;
            }

            string? key = null;
            if (isMap)
            {
                int colon = s.IndexOf(':', pos);
                if (colon < 0)
                    throw new FormatException("Missing ':' in map literal: " + s[start..]);
                key = s[pos..colon].Trim().Trim('"');
                pos = colon + 1;
            }

            var value = Trim(ParseParts(s, ref pos, [',', ')']));
            if (pos >= s.Length)
                throw new FormatException("Unterminated literal: " + s[start..]);
            entries.Add((key, value));
            if (s[pos++] == ')')
                break;
        }
        return new Literal(isMap, entries);
    }

    private sealed class Literal(bool isMap, List<(string? Key, List<object> Value)> entries)
    {
        public async Task<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
        {
            var values = new List<RuntimeValue>();
            foreach (var entry in entries)
                values.Add(await new ProcessedString(entry.Value).EvaluateValueAsync(context).ConfigureAwait(false));
            if (!isMap)
                return new RuntimeValue(values);
            var map = new Dictionary<string, RuntimeValue>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < entries.Count; i++)
                map[entries[i].Key!] = values[i];
            return new RuntimeValue(map);
        }
    }

    private sealed class Reference(RuntimeVariableName name, List<List<object>>? args)
    {
        public RuntimeValueType Type => name.Type;

        public async Task<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
        {
            if (args == null && context.TryGetVariableValue(name) is { } value)
                return value;

            var argValues = new List<RuntimeValue>();
            foreach (var arg in args ?? [])
                argValues.Add(await new ProcessedString(arg).EvaluateValueAsync(context).ConfigureAwait(false));

            return await context.TryEvaluateFunctionAsync(name, argValues).ConfigureAwait(false)
                ?? throw new ExecutionFailureException($"Could not resolve variable {name}.");
        }
    }
}

/// <summary>
/// A condition: operands are processed strings (optionally quoted), combined with ==, !=, !, &amp;&amp;,
/// || and parentheses. A lone operand is true when it is "true" (any case).
/// </summary>
public static class Predicate
{
    public static async Task<bool> EvaluteAsync(string condition, IVariableEvaluationContext context)
    {
        var tokens = Tokenize(condition ?? string.Empty);
        int pos = 0;
        var result = await OrAsync(tokens, pos, context).ConfigureAwait(false);
        if (result.next != tokens.Count)
            throw new FormatException("Invalid condition: " + condition);
        return result.value;
    }

    private static async Task<(bool value, int next)> OrAsync(List<string> t, int pos, IVariableEvaluationContext c)
    {
        var left = await AndAsync(t, pos, c).ConfigureAwait(false);
        while (left.next < t.Count && t[left.next] == "||")
        {
            var right = await AndAsync(t, left.next + 1, c).ConfigureAwait(false);
            left = (left.value || right.value, right.next);
        }
        return left;
    }

    private static async Task<(bool value, int next)> AndAsync(List<string> t, int pos, IVariableEvaluationContext c)
    {
        var left = await UnaryAsync(t, pos, c).ConfigureAwait(false);
        while (left.next < t.Count && t[left.next] == "&&")
        {
            var right = await UnaryAsync(t, left.next + 1, c).ConfigureAwait(false);
            left = (left.value && right.value, right.next);
        }
        return left;
    }

    private static async Task<(bool value, int next)> UnaryAsync(List<string> t, int pos, IVariableEvaluationContext c)
    {
        if (pos >= t.Count)
            throw new FormatException("Incomplete condition.");
        if (t[pos] == "!")
        {
            var inner = await UnaryAsync(t, pos + 1, c).ConfigureAwait(false);
            return (!inner.value, inner.next);
        }
        if (t[pos] == "(")
        {
            var inner = await OrAsync(t, pos + 1, c).ConfigureAwait(false);
            if (inner.next >= t.Count || t[inner.next] != ")")
                throw new FormatException("Missing ')' in condition.");
            return (inner.value, inner.next + 1);
        }

        var left = await OperandAsync(t[pos], c).ConfigureAwait(false);
        if (pos + 2 < t.Count + 1 && pos + 1 < t.Count && (t[pos + 1] == "==" || t[pos + 1] == "!="))
        {
            if (pos + 2 >= t.Count)
                throw new FormatException("Incomplete condition.");
            var right = await OperandAsync(t[pos + 2], c).ConfigureAwait(false);
            bool equal = string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
            return (t[pos + 1] == "==" ? equal : !equal, pos + 3);
        }
        return (string.Equals(left, "true", StringComparison.OrdinalIgnoreCase), pos + 1);
    }

    private static async Task<string> OperandAsync(string token, IVariableEvaluationContext c)
    {
        if (token.Length >= 2 && token[0] == '"' && token[^1] == '"')
            token = token[1..^1];
        return (await ProcessedString.Parse(token).EvaluateValueAsync(c).ConfigureAwait(false)).AsString();
    }

    private static List<string> Tokenize(string s)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        int depth = 0;
        void Flush()
        {
            if (current.ToString().Trim() is { Length: > 0 } v)
                tokens.Add(v);
            current.Clear();
        }
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            string two = i + 1 < s.Length ? s.Substring(i, 2) : string.Empty;
            if (c == '"')
            {
                int end = s.IndexOf('"', i + 1);
                if (end < 0)
                    throw new FormatException("Unterminated string in condition.");
                current.Append(s, i, end - i + 1);
                i = end;
            }
            else if (c == '`' && i + 1 < s.Length)
            {
                current.Append(s, i, 2);
                i++;
            }
            else if (depth == 0 && (two == "==" || two == "!=" || two == "&&" || two == "||"))
            {
                Flush();
                tokens.Add(two);
                i++;
            }
            else if (depth == 0 && current.ToString().Trim().Length == 0 && (c == '!' || c == '('))
            {
                tokens.Add(c.ToString());
            }
            else if (depth == 0 && c == ')')
            {
                Flush();
                tokens.Add(")");
            }
            else if (char.IsWhiteSpace(c) && depth == 0)
            {
                Flush();
            }
            else
            {
                if (c == '(') depth++;
                else if (c == ')') depth--;
                current.Append(c);
            }
        }
        Flush();
        return tokens;
    }
}
