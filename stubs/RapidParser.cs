// Part of the stand-in for the robot controller's RAPID program memory: reads a module's text
// into the positions of its declarations, routines and their parts. It knows what the calls in
// src/ ask about, not all of RAPID.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    internal enum DeclKind { Data, Type, Routine }

    internal class ParsedParameter
    {
        public string Name;
        public SymbolData Data = new SymbolData();
    }

    internal class ParsedDecl
    {
        public DeclKind Kind;
        public SymbolType RoutineType;
        public string Name;
        public string DataType;
        public TextPos Pos;
        public TextPos Local = TextPos.Empty;
        public TextPos DataDeclarations = TextPos.Empty;
        public TextPos Statements = TextPos.Empty;
        public TextPos Backward = TextPos.Empty;
        public TextPos Error = TextPos.Empty;
        public TextPos Undo = TextPos.Empty;
        public List<ParsedParameter> Parameters = new List<ParsedParameter>();
    }

    internal class ParsedModule
    {
        public string Name = string.Empty;
        public string Attributes = string.Empty;
        public TextPos Header = TextPos.Empty;
        public TextPos Extent = TextPos.Empty;
        public List<ParsedDecl> Decls = new List<ParsedDecl>();

        /// <summary>From the first to the last of the given declarations; the MODULE row when there are none.</summary>
        public TextPos Span(Predicate<ParsedDecl> which)
        {
            List<ParsedDecl> found = Decls.FindAll(which);
            if (found.Count == 0)
            {
                return Copy(Header);
            }
            TextPos first = found[0].Pos, last = found[found.Count - 1].Pos;
            return new TextPos(first.StartRow, first.StartColumn, last.EndRow, last.EndColumn);
        }

        public static TextPos Copy(TextPos p)
        {
            return new TextPos(p.ModuleInfo, p.StartRow, p.StartColumn, p.EndRow, p.EndColumn);
        }
    }

    internal static class RapidParser
    {
        private static readonly Regex Word = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*");

        public static ParsedModule Parse(string text)
        {
            string[] rows = text.Split('\n');
            ParsedModule module = new ParsedModule();
            int r = 0;
            for (; r < rows.Length; r++)
            {
                List<string> words = Words(rows[r]);
                if (Up(words, 0) == "MODULE")
                {
                    Match m = Regex.Match(Code(rows[r]), @"MODULE\s+(\w+)\s*(\((.*)\))?", RegexOptions.IgnoreCase);
                    module.Name = m.Groups[1].Value;
                    module.Attributes = m.Groups[3].Value;
                    module.Header = RowPos(rows, r, r);
                    break;
                }
            }
            for (r++; r < rows.Length; r++)
            {
                List<string> words = Words(rows[r]);
                if (Up(words, 0) == "ENDMODULE")
                {
                    module.Extent = new TextPos(module.Header.StartRow, module.Header.StartColumn, r + 1, EndCol(rows[r]));
                    break;
                }
                int k = (Up(words, 0) == "LOCAL" || Up(words, 0) == "TASK") ? 1 : 0;
                string key = Up(words, k);
                ParsedDecl decl = new ParsedDecl();
                if (k == 1)
                {
                    int c = FirstCol(rows[r]);
                    decl.Local = new TextPos(r + 1, c, r + 1, c + words[0].Length - 1);
                }
                if (key == "PROC" || key == "FUNC" || key == "TRAP")
                {
                    r = ParseRoutine(rows, r, key, decl);
                }
                else if (key == "VAR" || key == "PERS" || key == "CONST")
                {
                    int end = StatementEnd(rows, r);
                    decl.Kind = DeclKind.Data;
                    decl.DataType = k + 1 < words.Count ? words[k + 1] : string.Empty;
                    decl.Name = k + 2 < words.Count ? words[k + 2] : string.Empty;
                    decl.Pos = RowPos(rows, r, end);
                    r = end;
                }
                else if (key == "RECORD" || key == "ALIAS")
                {
                    int end = key == "RECORD" ? FindRow(rows, r + 1, "ENDRECORD") : StatementEnd(rows, r);
                    decl.Kind = DeclKind.Type;
                    int n = k + (key == "RECORD" ? 1 : 2);
                    decl.Name = n < words.Count ? words[n] : string.Empty;
                    decl.Pos = RowPos(rows, r, end);
                    r = end;
                }
                else
                {
                    continue;
                }
                module.Decls.Add(decl);
            }
            return module;
        }

        /// <summary>Reads a routine from its first row; returns the row of its END word.</summary>
        private static int ParseRoutine(string[] rows, int r, string key, ParsedDecl decl)
        {
            decl.Kind = DeclKind.Routine;
            decl.RoutineType = key == "PROC" ? SymbolType.Procedure : key == "FUNC" ? SymbolType.Function : SymbolType.Trap;
            string header = Code(rows[r]);
            int headerEnd = r;
            if (key != "TRAP")
            {
                while (headerEnd + 1 < rows.Length && Depth(header) > 0 && header.IndexOf('(') >= 0)
                {
                    header += " " + Code(rows[++headerEnd]);
                }
            }
            Match m = Regex.Match(header, @"\b" + key + (key == "FUNC" ? @"\s+(\w+)" : "()") + @"\s+(\w+)", RegexOptions.IgnoreCase);
            decl.DataType = key == "FUNC" ? m.Groups[1].Value : null;
            decl.Name = m.Groups[2].Value;
            Match parameters = Regex.Match(header, @"\((.*)\)");
            ParseParameters(parameters.Groups[1].Value, decl.Parameters);

            int end = FindRow(rows, headerEnd + 1, "END" + key);
            decl.Pos = new TextPos(r + 1, FirstCol(rows[r]), end + 1, FirstCol(rows[end]) + 2 + key.Length);

            // The body's parts: data declarations, then statements, then the handlers.
            string section = "data";
            int handlerRow = -1;
            bool inDecl = false;
            for (int b = headerEnd + 1; b < end; b++)
            {
                List<string> words = Words(rows[b]);
                string first = Up(words, 0);
                if (Code(rows[b]).Trim().Length == 0)
                {
                    continue;
                }
                if (!inDecl && (first == "BACKWARD" || first == "ERROR" || first == "UNDO"))
                {
                    section = first;
                    handlerRow = b;
                    int c = FirstCol(rows[b]) + first.Length;
                    SetList(decl, section, new TextPos(b + 1, c, b + 1, c - 1));
                    continue;
                }
                if (section == "data")
                {
                    bool declRow = inDecl || first == "VAR" || first == "PERS" || first == "CONST"
                        || Code(rows[b]).Trim() == "<DDN>";
                    if (declRow)
                    {
                        inDecl = Code(rows[b]).IndexOf(';') < 0 && Code(rows[b]).Trim() != "<DDN>";
                        decl.DataDeclarations = Extend(decl.DataDeclarations, rows, b);
                        continue;
                    }
                    section = "statements";
                }
                if (section == "statements")
                {
                    decl.Statements = Extend(decl.Statements, rows, b);
                }
                else
                {
                    TextPos list = GetList(decl, section);
                    SetList(decl, section, list.StartRow == handlerRow + 1 ? Extend(TextPos.Empty, rows, b) : Extend(list, rows, b));
                }
            }
            return end;
        }

        private static TextPos GetList(ParsedDecl decl, string section)
        {
            return section == "BACKWARD" ? decl.Backward : section == "ERROR" ? decl.Error : decl.Undo;
        }

        private static void SetList(ParsedDecl decl, string section, TextPos pos)
        {
            if (section == "BACKWARD") decl.Backward = pos;
            else if (section == "ERROR") decl.Error = pos;
            else decl.Undo = pos;
        }

        /// <summary>
        /// "num a, \num b | num c" gives a (slot 1, required), b (slot 2, alternative 1) and c
        /// (slot 2, alternative 2).
        /// </summary>
        private static void ParseParameters(string text, List<ParsedParameter> parameters)
        {
            if (text.Trim().Length == 0)
            {
                return;
            }
            int slot = 0;
            foreach (string item in SplitTop(text, ','))
            {
                slot++;
                string trimmed = item.Trim();
                bool required = !trimmed.StartsWith("\\");
                string[] alternatives = SplitTop(trimmed.TrimStart('\\'), '|').ToArray();
                for (int a = 0; a < alternatives.Length; a++)
                {
                    string alt = alternatives[a].Trim();
                    ParsedParameter p = new ParsedParameter();
                    p.Data.Dimension = alt.Split('*').Length - 1;
                    int brace = alt.IndexOf('{');
                    List<string> words = new List<string>(Regex.Split((brace >= 0 ? alt.Substring(0, brace) : alt).Trim(), @"\s+"));
                    string mode = words.Count > 2 ? words[0].ToUpperInvariant() : string.Empty;
                    p.Data.Mode = mode == "VAR" ? SymbolTransferMode.Var : mode == "INOUT" ? SymbolTransferMode.InOut
                        : mode == "PERS" ? SymbolTransferMode.PersistentInOut : SymbolTransferMode.In;
                    p.Name = words[words.Count - 1];
                    p.Data.DataType = words.Count > 1 ? words[words.Count - 2] : string.Empty;
                    p.Data.Required = required;
                    p.Data.ParameterNumber = slot;
                    p.Data.AlternativeParameterNumber = required ? 0 : a + 1;
                    parameters.Add(p);
                }
            }
        }

        private static List<string> SplitTop(string text, char separator)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '{' || text[i] == '(') depth++;
                else if (text[i] == '}' || text[i] == ')') depth--;
                else if (text[i] == separator && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        private static int Depth(string text)
        {
            int depth = 0;
            foreach (char c in text)
            {
                if (c == '(') depth++;
                else if (c == ')') depth--;
            }
            return depth;
        }

        private static TextPos Extend(TextPos list, string[] rows, int b)
        {
            TextPos row = RowPos(rows, b, b);
            return list == TextPos.Empty ? row : new TextPos(list.StartRow, list.StartColumn, row.EndRow, row.EndColumn);
        }

        private static int StatementEnd(string[] rows, int r)
        {
            while (r + 1 < rows.Length && Code(rows[r]).IndexOf(';') < 0)
            {
                r++;
            }
            return r;
        }

        private static int FindRow(string[] rows, int from, string word)
        {
            for (int r = from; r < rows.Length; r++)
            {
                List<string> words = Words(rows[r]);
                if (Up(words, 0) == word)
                {
                    return r;
                }
            }
            throw new FormatException(word + " is missing");
        }

        /// <summary>0-based rows r to end, from the first to the last non-blank character.</summary>
        private static TextPos RowPos(string[] rows, int r, int end)
        {
            return new TextPos(r + 1, FirstCol(rows[r]), end + 1, EndCol(rows[end]));
        }

        private static int FirstCol(string row)
        {
            return row.Length - row.TrimStart().Length + 1;
        }

        private static int EndCol(string row)
        {
            return row.TrimEnd().Length;
        }

        private static string Up(List<string> words, int i)
        {
            return i < words.Count ? words[i].ToUpperInvariant() : string.Empty;
        }

        /// <summary>The row without its comment; a "!" inside a string is kept.</summary>
        private static string Code(string row)
        {
            bool inString = false;
            for (int i = 0; i < row.Length; i++)
            {
                if (row[i] == '"') inString = !inString;
                else if (row[i] == '!' && !inString) return row.Substring(0, i);
            }
            return row;
        }

        /// <summary>The row's leading words, up to the first other character.</summary>
        private static List<string> Words(string row)
        {
            List<string> words = new List<string>();
            string rest = Code(row).Trim();
            Match m;
            while ((m = Word.Match(rest)).Success)
            {
                words.Add(m.Value);
                rest = rest.Substring(m.Length).TrimStart();
            }
            return words;
        }
    }
}
