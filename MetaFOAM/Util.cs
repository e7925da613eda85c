using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MetaFOAM
{
    public static class Util
    {
        const int KeyWidth = 16;

        internal static string Format(double d) => d.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>An OpenFOAM vector: "(x y z)".</summary>
        internal static string FormatVector(params double[] v) => "(" + string.Join(" ", v.Select(Format)) + ")";

        /// <summary>Throws when a name is unsafe as a file name or shell token (only letters, digits, '_', '-', '.').</summary>
        public static void ValidateIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == ".." || name.StartsWith("-") || !Regex.IsMatch(name, @"^[A-Za-z0-9_.\-]+$"))
                throw new ArgumentException($"'{name}' is not a valid name: use letters, digits, '_', '-' and '.' only.");
        }

        /// <summary>Throws when a path is empty, climbs out with "..", or holds characters a shell would act on.</summary>
        public static void ValidatePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("The path is empty.");
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || path.IndexOfAny("\"'`$;&|<>*?\r\n".ToCharArray()) >= 0)
                throw new ArgumentException($"The path '{path}' holds characters that are not allowed.");
            if (path.Split('/', '\\').Contains(".."))
                throw new ArgumentException($"The path '{path}' must not contain '..'.");
        }

        /// <summary>Removes a folder with everything in it.</summary>
        public static void ClearDirectory(string path) => Directory.Delete(path, true);

        /// <summary>Reads "(x y z)" or "x y z".</summary>
        public static bool TryParseVector(string text, out double x, out double y, out double z)
        {
            x = y = z = 0;
            var parts = (text ?? "").Trim().TrimStart('(').TrimEnd(')').Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var inv = CultureInfo.InvariantCulture;
            return parts.Length == 3
                && double.TryParse(parts[0], NumberStyles.Float, inv, out x)
                && double.TryParse(parts[1], NumberStyles.Float, inv, out y)
                && double.TryParse(parts[2], NumberStyles.Float, inv, out z);
        }

        #region parse

        /// <summary>
        /// Reads an OpenFOAM dictionary file's text. A value is kept as its text; a sub-dictionary
        /// as a Foamonary; a list holding dictionaries as a Foamist under its keyword, or under its
        /// count when it has none (as the patches of polyMesh/boundary, found by their names).
        /// </summary>
        public static Foamonary ParseOFDictionaryNew(string[] lines)
        {
            var tokens = Tokenize(lines);
            int i = 0;
            var dict = new Foamonary();
            ParseEntries(tokens, ref i, dict, false);
            return dict;
        }

        struct Token
        {
            public string Text;
            public int Line;
        }

        static List<Token> Tokenize(string[] lines)
        {
            var tokens = new List<Token>();
            bool inComment = false;
            for (int n = 0; n < lines.Length; n++)
            {
                string s = lines[n];
                int p = 0;
                while (p < s.Length)
                {
                    if (inComment)
                    {
                        int end = s.IndexOf("*/", p, StringComparison.Ordinal);
                        if (end < 0) { p = s.Length; continue; }
                        inComment = false; p = end + 2; continue;
                    }
                    char c = s[p];
                    if (char.IsWhiteSpace(c)) { p++; continue; }
                    if (c == '/' && p + 1 < s.Length && s[p + 1] == '/') break;
                    if (c == '/' && p + 1 < s.Length && s[p + 1] == '*') { inComment = true; p += 2; continue; }
                    if ("{}();".IndexOf(c) >= 0) { tokens.Add(new Token { Text = c.ToString(), Line = n }); p++; continue; }
                    int start = p;
                    if (c == '"')
                    {
                        p = s.IndexOf('"', p + 1);
                        p = p < 0 ? s.Length : p + 1;
                    }
                    else while (p < s.Length && !char.IsWhiteSpace(s[p]) && "{}();".IndexOf(s[p]) < 0) p++;
                    tokens.Add(new Token { Text = s.Substring(start, p - start), Line = n });
                }
            }
            return tokens;
        }

        /// <summary>Reads "key value;", "key { … }" and "key ( … )" entries until a closing brace or the end.</summary>
        static void ParseEntries(List<Token> t, ref int i, Foamonary dict, bool inBraces)
        {
            while (i < t.Count)
            {
                string key = t[i].Text;
                if (key == "}") { i++; if (inBraces) return; continue; }
                if (key == ";") { i++; continue; }
                i++;
                if (key.StartsWith("#"))
                {
                    // a directive runs to the end of its line
                    var rest = new List<string>();
                    while (i < t.Count && t[i].Line == t[i - 1 - rest.Count].Line) rest.Add(t[i++].Text);
                    dict.Set(key, Join(rest));
                    continue;
                }
                if (i < t.Count && t[i].Text == "{")
                {
                    i++;
                    var sub = new Foamonary();
                    ParseEntries(t, ref i, sub, true);
                    dict.Set(key, sub);
                }
                else if (i < t.Count && t[i].Text == "(")
                {
                    dict.Set(key, ParseList(t, ref i));
                    if (i < t.Count && t[i].Text == ";") i++;
                }
                else
                {
                    var value = new List<string>();
                    int depth = 0;
                    while (i < t.Count && !(depth == 0 && (t[i].Text == ";" || t[i].Text == "}")))
                    {
                        if (t[i].Text == "(") depth++;
                        if (t[i].Text == ")") depth--;
                        value.Add(t[i++].Text);
                    }
                    if (i < t.Count && t[i].Text == ";") i++;
                    dict.Set(key, Join(value));
                }
            }
        }

        /// <summary>Reads "( … )" at t[i]: a Foamist when it holds dictionaries, else its text.</summary>
        static object ParseList(List<Token> t, ref int i)
        {
            int start = i;
            var list = new Foamist();
            bool hasDict = false;
            i++;
            while (i < t.Count && t[i].Text != ")")
            {
                if (t[i].Text == "{")
                {
                    i++; var sub = new Foamonary(); ParseEntries(t, ref i, sub, true);
                    list.Add(sub); hasDict = true;
                }
                else if (i + 1 < t.Count && t[i + 1].Text == "{")
                {
                    string name = t[i].Text; i += 2;
                    var sub = new Foamonary(); ParseEntries(t, ref i, sub, true);
                    list.Add(name, sub); hasDict = true;
                }
                else if (t[i].Text == "(") list.Add(ParseList(t, ref i));
                else list.Add(t[i++].Text);
            }
            i++;
            return hasDict ? list : Join(t.Skip(start).Take(i - start).Select(x => x.Text));
        }

        /// <summary>Joins tokens with single spaces, none inside brackets or between a count and its list.</summary>
        static string Join(IEnumerable<string> tokens)
        {
            var sb = new StringBuilder();
            string prev = null;
            foreach (var s in tokens)
            {
                bool tight = prev == null || prev == "(" || s == ")" || s == ";" || (s == "(" && int.TryParse(prev, out _));
                if (!tight) sb.Append(' ');
                sb.Append(s);
                prev = s;
            }
            return sb.ToString();
        }

        #endregion

        #region print

        /// <summary>
        /// Writes a dictionary as OpenFOAM text at an indent level. <paramref name="asFile"/> adds the
        /// banner and closing line of a file; <paramref name="alignValues"/> lines values up in a column.
        /// </summary>
        public static void PrintOFDictionaryNew(Foamonary foamonary, int indent, bool asFile, ref StringBuilder sb, bool alignValues)
        {
            if (asFile) sb.AppendLine("/*--------------------------------*- C++ -*----------------------------------*/");
            string pad = new string(' ', 4 * indent);
            if (asFile && IsTable(foamonary)) PrintTable(foamonary, indent, sb);
            else
            {
                foreach (var item in foamonary.Items)
                {
                    if (item.Value is Foamist list) PrintList(item.Key, list, indent, sb, alignValues);
                    else if (item.Value is Foamonary sub)
                    {
                        sb.Append(pad).AppendLine(item.Key).Append(pad).AppendLine("{");
                        PrintOFDictionaryNew(sub, indent + 1, false, ref sb, alignValues);
                        sb.Append(pad).AppendLine("}");
                    }
                    else sb.Append(pad).AppendLine(KeyValue(item.Key, (string)item.Value, alignValues));
                }
            }
            if (asFile) sb.AppendLine().AppendLine("// ************************************************************************* //");
        }

        /// <summary>True when every key is an index and every value text.</summary>
        internal static bool IsTable(Foamonary f) => f.Items.Count > 0 && f.Items.All(i => int.TryParse(i.Key, out _) && i.Value is string);

        /// <summary>A file of (time value) rows, one a key, is a list of its values.</summary>
        internal static void PrintTable(Foamonary f, int indent, StringBuilder sb)
        {
            string pad = new string(' ', 4 * indent);
            sb.Append(pad).AppendLine("(");
            foreach (var item in f.Items) sb.Append(pad).Append("    ").AppendLine((string)item.Value);
            sb.Append(pad).AppendLine(")");
        }

        static string KeyValue(string key, string value, bool align)
        {
            string k = align ? key.PadRight(Math.Max(KeyWidth, key.Length + 1)) : key + " ";
            bool bare = key.StartsWith("#") || (value.StartsWith("{") && value.EndsWith("}"));
            return k + value + (bare ? "" : ";");
        }

        /// <summary>A list of plain values goes on one line; one holding dictionaries goes one element a line.</summary>
        static void PrintList(string key, Foamist list, int indent, StringBuilder sb, bool align)
        {
            string pad = new string(' ', 4 * indent), inner = new string(' ', 4 * (indent + 1));
            string end = key == "" || int.TryParse(key, out _) ? "" : ";";
            if (list.Items.All(x => x.Value is string) && Enumerable.Range(0, list.Items.Count).All(n => !list.IsNamed(n)))
            {
                sb.Append(pad).AppendLine((key + " (").TrimStart() + string.Join(" ", list.Items.Select(x => x.Value)) + ")" + end);
                return;
            }
            if (key != "") sb.Append(pad).AppendLine(key);
            sb.Append(pad).AppendLine("(");
            for (int n = 0; n < list.Items.Count; n++)
            {
                var x = list.Items[n];
                if (list.IsNamed(n)) sb.Append(inner).AppendLine(x.Key);
                if (x.Value is Foamist sublist) PrintList("", sublist, indent + 1, sb, align);
                else if (x.Value is Foamonary d)
                {
                    sb.Append(inner).AppendLine("{");
                    PrintOFDictionaryNew(d, indent + 2, false, ref sb, align);
                    sb.Append(inner).AppendLine("}");
                }
                else sb.Append(inner).AppendLine((string)x.Value);
            }
            sb.Append(pad).AppendLine(")" + end);
        }

        #endregion
    }
}
