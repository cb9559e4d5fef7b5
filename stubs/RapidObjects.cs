// Stand-in for the pendant SDK's DRAVEVIO.Robotics.Dcl.Rapid objects: the controller's tasks,
// modules, routines and symbols, read from and written to ControllerMemory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class Rapid : IDisposable
    {
        private static readonly HashSet<string> ReservedWords = new HashSet<string>(
            ("ALIAS AND BACKWARD CASE CONNECT CONST DEFAULT DIV DO ELSE ELSEIF ENDFOR ENDFUNC ENDIF ENDMODULE "
            + "ENDPROC ENDRECORD ENDTEST ENDTRAP ENDWHILE ERROR EXIT FALSE FOR FROM FUNC GOTO IF INOUT LOCAL MOD "
            + "MODULE NOSTEPIN NOT NOVIEW OR PERS PROC RAISE READONLY RECORD RETRY RETURN STEP SYSMODULE TEST THEN "
            + "TO TRAP TRUE TRYNEXT UNDO VAR VIEWONLY WHILE WITH XOR").Split(' '));

        public TaskInfo[] Tasks
        {
            get { return ControllerMemory.Tasks; }
        }

        /// <summary>A letter, then letters, digits and _, at most 32 characters.</summary>
        public static ValidIdentifierResult IsValidIdentifier(string name)
        {
            if (!Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9_]*$"))
            {
                return ValidIdentifierResult.Invalid;
            }
            return name.Length > 32 ? ValidIdentifierResult.TooLong : ValidIdentifierResult.Valid;
        }

        public static bool IsReservedWord(string word)
        {
            return ReservedWords.Contains(word.ToUpperInvariant());
        }

        /// <summary>The symbols declared in the module that moduleUrl names.</summary>
        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited properties, string name, string type, string moduleUrl)
        {
            return RapidParser.Parse(ControllerMemory.GetModuleText(moduleUrl)).Decls.Select(d => new RobSymbolDynamic(d.Name)).ToArray();
        }

        public void Dispose() { }
    }

    public class Task : IDisposable
    {
        public Task(TaskInfo info)
        {
            Info = info;
        }

        public TaskInfo Info { get; private set; }

        public string Name
        {
            get { return Info.Name; }
        }

        /// <summary>Empty: the stand-in runs no coordinated cell.</summary>
        public string ProgramName
        {
            get { return string.Empty; }
        }

        public int Number
        {
            get { return Array.FindIndex(ControllerMemory.Tasks, t => t.Name == Info.Name) + 1; }
        }

        public ModuleInfo[] Modules
        {
            get { return ControllerMemory.Modules(Info); }
        }

        /// <summary>
        /// The task's modules and what is declared at module level in them whose whole name the
        /// pattern matches, case-insensitive.
        /// </summary>
        public SymbolInfo[] SearchSymbolsByRegularExpression(TextPos scope, string pattern, SymbolSearchMethod method, string type, bool global)
        {
            Regex regex = new Regex("^(?:" + pattern + ")$", RegexOptions.IgnoreCase);
            List<SymbolInfo> found = new List<SymbolInfo>();
            foreach (ModuleInfo module in Modules)
            {
                if (regex.IsMatch(module.Name))
                {
                    found.Add(new SymbolInfo(module.Name, module.Url));
                }
                foreach (ParsedDecl decl in new Module(module).Parsed.Decls)
                {
                    if (regex.IsMatch(decl.Name))
                    {
                        found.Add(new SymbolInfo(decl.Name, module.Url + "/" + decl.Name));
                    }
                }
            }
            return found.ToArray();
        }

        public void Dispose() { }
    }

    public class Module : IDisposable
    {
        public Module(ModuleInfo info)
        {
            Info = info;
        }

        public ModuleInfo Info { get; private set; }

        public string Name
        {
            get { return Info.Name; }
        }

        internal string Text
        {
            get { return ControllerMemory.GetModuleText(Info.Url); }
        }

        internal ParsedModule Parsed
        {
            get { return RapidParser.Parse(Text); }
        }

        public RoutineInfo[] Routines
        {
            get { return Parsed.Decls.Where(d => d.Kind == DeclKind.Routine).Select(d => RoutineInfoOf(d)).ToArray(); }
        }

        public string GetText(TextPos pos)
        {
            string text = Text;
            int start, end;
            Range(text, pos, out start, out end);
            return text.Substring(start, end - start);
        }

        /// <summary>The rows from startRow to endRow, without the last line break.</summary>
        public string GetText(int startRow, int endRow)
        {
            return GetText(new TextPos(startRow, 1, endRow, -1)).TrimEnd('\n');
        }

        public void SetText(TextPos pos, string text, ReplaceMode mode)
        {
            SetText(pos, text, mode, QueryMode.eStandard);
        }

        /// <summary>eInsertAfter and Skip insert after the range's end; other modes replace it.</summary>
        public void SetText(TextPos pos, string text, ReplaceMode mode, QueryMode queryMode)
        {
            string old = Text;
            int start, end;
            Range(old, pos, out start, out end);
            if ((mode & (ReplaceMode.eInsertAfter | ReplaceMode.Skip)) != 0)
            {
                start = end;
            }
            Write(old.Substring(0, start) + text + old.Substring(end), queryMode);
        }

        /// <summary>eQuery, Silent and Forced write past the program pointer.</summary>
        internal void Write(string text, QueryMode queryMode)
        {
            ControllerMemory.SetModuleText(Info.Url, text,
                queryMode == QueryMode.eQuery || queryMode == QueryMode.Silent || queryMode == QueryMode.Forced);
        }

        /// <summary>The text of source in sourceRange replaces destination.</summary>
        public void PasteFromModule(Module source, TextPos sourceRange, TextPos destination, ReplaceMode mode)
        {
            SetText(destination, source.GetText(sourceRange), ReplaceMode.Overwrite);
        }

        /// <summary>A PROC's parts as ObjectChildrenProcDecl, a FUNC's or TRAP's as ObjectChildren.</summary>
        public ObjectChildrenBase GetObjectChildren(TextPos routinePos)
        {
            ParsedDecl decl = Routine(routinePos);
            if (decl == null)
            {
                throw NotFound(routinePos.StartRow.ToString());
            }
            return decl.RoutineType == SymbolType.Procedure ? new ObjectChildrenProcDecl(decl, Info) : new ObjectChildren(decl, Info);
        }

        /// <summary>The declaration of the module, or of a symbol declared in it, twice over.</summary>
        public void GetSymbolDeclaration(string url, out TextPos declaration, out TextPos declaration2)
        {
            ParsedModule parsed = Parsed;
            if (string.Equals(url, Info.Url, StringComparison.OrdinalIgnoreCase))
            {
                declaration = Position(parsed.Extent);
            }
            else
            {
                ParsedDecl decl = parsed.Decls.FirstOrDefault(d => string.Equals(Info.Url + "/" + d.Name, url, StringComparison.OrdinalIgnoreCase));
                if (decl == null)
                {
                    throw NotFound(url);
                }
                declaration = Position(decl.Pos);
            }
            declaration2 = Position(declaration);
        }

        /// <summary>
        /// eMODULEDECL and ModuleMain give the module's declarations, AllData its data
        /// declarations; both give the MODULE row when there are none.
        /// </summary>
        public void GetObjectListExt(string url, RobObjectListType type, out TextPos list)
        {
            if (!string.Equals(url, Info.Url, StringComparison.OrdinalIgnoreCase))
            {
                throw NotFound(url);
            }
            list = Position(Parsed.Span(d => type != RobObjectListType.AllData || d.Kind == DeclKind.Data));
        }

        public SymbolInfo GetRoutine(string name)
        {
            ParsedDecl decl = Parsed.Decls.FirstOrDefault(d => d.Kind == DeclKind.Routine && string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            return decl == null ? null : RoutineInfoOf(decl);
        }

        public SymbolInfo GetRoutine(TextPos pos)
        {
            ParsedDecl decl = Routine(pos);
            return decl == null ? null : RoutineInfoOf(decl);
        }

        public void Dispose() { }

        internal ParsedDecl Routine(TextPos pos)
        {
            return Parsed.Decls.FirstOrDefault(d => d.Kind == DeclKind.Routine && d.Pos.StartRow == pos.StartRow);
        }

        internal RoutineInfo RoutineInfoOf(ParsedDecl decl)
        {
            return new RoutineInfo(decl.Name, Info, decl.RoutineType);
        }

        internal TextPos Position(TextPos pos)
        {
            return new TextPos(Info, pos.StartRow, pos.StartColumn, pos.EndRow, pos.EndColumn);
        }

        /// <summary>The stand-in's own error for a name that the program does not hold.</summary>
        internal static GeneralException NotFound(string what)
        {
            return new GeneralException(unchecked((int)0xC0048402), "Not found: " + what, null);
        }

        /// <summary>The offsets of a range: from its start to one past its end.</summary>
        internal static void Range(string text, TextPos pos, out int start, out int end)
        {
            start = RowStart(text, pos.StartRow) + pos.StartColumn - 1;
            end = pos.EndColumn < 0 ? RowStart(text, pos.EndRow + 1) : RowStart(text, pos.EndRow) + pos.EndColumn;
            start = Math.Min(Math.Max(start, 0), text.Length);
            end = Math.Min(Math.Max(end, start), text.Length);
        }

        /// <summary>The offset of a row's first character; the text's length past the last row.</summary>
        internal static int RowStart(string text, int row)
        {
            int offset = 0;
            for (int r = 1; r < row; r++)
            {
                int newline = text.IndexOf('\n', offset);
                if (newline < 0)
                {
                    return text.Length;
                }
                offset = newline + 1;
            }
            return offset;
        }
    }

    public class Routine : IDisposable
    {
        private readonly ParsedDecl _decl;
        private readonly Module _module;

        public Routine(RoutineInfo info, Module module)
        {
            RoutineInfo = info;
            _module = module;
            _decl = module.Parsed.Decls.FirstOrDefault(d => d.Kind == DeclKind.Routine && string.Equals(d.Name, info.Name, StringComparison.OrdinalIgnoreCase));
            if (_decl == null)
            {
                throw Module.NotFound(info.Url);
            }
        }

        public RoutineInfo RoutineInfo { get; private set; }

        public string Name
        {
            get { return _decl.Name; }
        }

        public SymbolType Type
        {
            get { return _decl.RoutineType; }
        }

        public string DataType
        {
            get { return _decl.DataType; }
        }

        public ModuleInfo ModuleInfo
        {
            get { return _module.Info; }
        }

        /// <summary>Where the routine stood when this object was made.</summary>
        public TextPos TextPos
        {
            get { return _module.Position(_decl.Pos); }
        }

        public SymbolData Properties
        {
            get { return new SymbolData { DataType = _decl.DataType, Local = _decl.Local != TextPos.Empty }; }
        }

        /// <summary>The parameters, the last declared first.</summary>
        public SymbolInfo[] RoutineParameters
        {
            get
            {
                return _decl.Parameters.AsEnumerable().Reverse()
                    .Select(p => new SymbolInfo(p.Name, RoutineInfo.Url + "/" + p.Name) { Data = p.Data }).ToArray();
            }
        }

        public void Dispose() { }
    }

    public class Symbol
    {
        public Symbol(SymbolInfo info, Module module)
        {
            Info = info;
        }

        public SymbolInfo Info { get; private set; }

        public SymbolData Properties
        {
            get { return Info.Data; }
        }
    }

    public abstract class ObjectChildrenBase
    {
        internal readonly ParsedDecl Decl;
        internal readonly ModuleInfo Module;

        internal ObjectChildrenBase(ParsedDecl decl, ModuleInfo module)
        {
            Decl = decl;
            Module = module;
        }

        internal TextPos Get(TextPos pos)
        {
            return pos == TextPos.Empty ? TextPos.Empty : new TextPos(Module, pos.StartRow, pos.StartColumn, pos.EndRow, pos.EndColumn);
        }
    }

    /// <summary>The lists of a routine's parts; a list that is not there is TextPos.Empty.</summary>
    public class ObjectChildren : ObjectChildrenBase
    {
        internal ObjectChildren(ParsedDecl decl, ModuleInfo module) : base(decl, module) { }

        public TextPos GetDataDeclarationList() { return Get(Decl.DataDeclarations); }
        public TextPos GetStatements() { return Get(Decl.Statements); }
        public TextPos GetErrorStatements() { return Get(Decl.Error); }
        public TextPos GetUndoStatements() { return Get(Decl.Undo); }
    }

    public class ObjectChildrenProcDecl : ObjectChildren
    {
        internal ObjectChildrenProcDecl(ParsedDecl decl, ModuleInfo module) : base(decl, module) { }

        public TextPos GetBackwardStatements() { return Get(Decl.Backward); }
        public TextPos GetLocal() { return Get(Decl.Local); }
    }

    public class RapidDataBrowser : IDisposable
    {
        private static readonly string[] BuiltInTypes = (
            "bool byte clock confdata dionum dnum errnum extjoint intnum iodev jointtarget loaddata num orient "
            + "pos pose robjoint robtarget signalai signalao signaldi signaldo signalgi signalgo speeddata "
            + "stoppointdata string tooldata triggdata wobjdata zonedata").Split(' ');

        /// <summary>RAPID's built-in data types and the RECORD and ALIAS types of the scope's modules.</summary>
        public SymbolInfo[] GetDataTypes(string scopeUrl)
        {
            List<SymbolInfo> types = BuiltInTypes.Select(t => new SymbolInfo(t, "RAPID/" + t)).ToList();
            foreach (TaskInfo task in ControllerMemory.Tasks)
            {
                if (!(task.Url + "/").StartsWith(scopeUrl + "/", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (ModuleInfo module in ControllerMemory.Modules(task))
                {
                    types.AddRange(new Module(module).Parsed.Decls.Where(d => d.Kind == DeclKind.Type)
                        .Select(d => new SymbolInfo(d.Name, module.Url + "/" + d.Name)));
                }
            }
            return types.ToArray();
        }

        public void Dispose() { }
    }

    /// <summary>Keeps copied text under an id and pastes it as whole rows.</summary>
    public static class CopyPasteManager
    {
        private static readonly Dictionary<object, string> _copies = new Dictionary<object, string>();

        public static object Copy(Module module, TextPos range, object owner)
        {
            object id = _copies.Count + 1;
            _copies[id] = module.GetText(range);
            return id;
        }

        /// <summary>
        /// Puts the text in just below pos's last row. With UpdateTextPos, pos becomes the empty
        /// point right after the pasted rows.
        /// </summary>
        public static void Paste(Module module, TextPos pos, ReplaceMode mode, QueryMode queryMode, object id)
        {
            string text = _copies[id];
            if (!text.EndsWith("\n"))
            {
                text += "\n";
            }
            string old = module.Text;
            int at = Module.RowStart(old, pos.EndRow + 1);
            string before = old.Substring(0, at);
            if (before.Length > 0 && !before.EndsWith("\n"))
            {
                before += "\n";
            }
            module.Write(before + text + old.Substring(at), queryMode);
            if ((mode & ReplaceMode.UpdateTextPos) != 0)
            {
                int row = pos.EndRow + 1 + text.Count(c => c == '\n');
                pos.StartRow = pos.EndRow = row;
                pos.StartColumn = 1;
                pos.EndColumn = 0;
            }
        }
    }
}
