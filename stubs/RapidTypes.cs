// Stand-in for the pendant SDK's DRAVEVIO.Robotics.Dcl.Rapid value types: text positions, the
// info objects that name a task, module, routine or symbol by its URL, and the enums src/ passes.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// A range of a module's text. Rows and columns count from 1; EndColumn is the last
    /// character's column, and -1 runs to the end of the row, line break included.
    /// </summary>
    public class TextPos
    {
        public ModuleInfo ModuleInfo;
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;

        public TextPos() { }

        public TextPos(int startRow, int startColumn, int endRow, int endColumn)
            : this(null, startRow, startColumn, endRow, endColumn) { }

        public TextPos(ModuleInfo moduleInfo, int startRow, int startColumn, int endRow, int endColumn)
        {
            ModuleInfo = moduleInfo;
            StartRow = startRow;
            StartColumn = startColumn;
            EndRow = endRow;
            EndColumn = endColumn;
        }

        /// <summary>A new empty value on each read, since callers change what they get.</summary>
        public static TextPos Empty
        {
            get { return new TextPos(); }
        }

        /// <summary>Whichever of a, b and c ends last above t; Empty when none does.</summary>
        public static TextPos PrecedingExtension(TextPos t, TextPos a, TextPos b, TextPos c)
        {
            TextPos result = Empty;
            foreach (TextPos p in new[] { a, b, c })
            {
                if (p != Empty && p.EndRow < t.StartRow && p.EndRow > result.EndRow)
                {
                    result = p;
                }
            }
            return new TextPos(result.ModuleInfo, result.StartRow, result.StartColumn, result.EndRow, result.EndColumn);
        }

        public static bool operator ==(TextPos a, TextPos b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return ReferenceEquals(a, b);
            }
            return a.StartRow == b.StartRow && a.StartColumn == b.StartColumn
                && a.EndRow == b.EndRow && a.EndColumn == b.EndColumn;
        }

        public static bool operator !=(TextPos a, TextPos b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as TextPos;
        }

        public override int GetHashCode()
        {
            return StartRow ^ (StartColumn << 8) ^ (EndRow << 16) ^ (EndColumn << 24);
        }
    }

    public class TaskInfo
    {
        public TaskInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Url
        {
            get { return "RAPID/" + Name; }
        }
    }

    /// <summary>A module of a task; its attributes come from its MODULE row.</summary>
    public class ModuleInfo
    {
        internal ModuleInfo(string name, TaskInfo taskInfo, string attributes)
        {
            Name = name;
            TaskInfo = taskInfo;
            string upper = attributes.ToUpperInvariant();
            IsNoView = upper.Contains("NOVIEW");
            IsReadOnly = upper.Contains("READONLY");
            IsViewOnly = upper.Contains("VIEWONLY");
        }

        public string Name { get; private set; }
        public TaskInfo TaskInfo { get; private set; }
        public bool IsNoView { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsViewOnly { get; private set; }

        public bool IsEncoded
        {
            get { return false; }
        }

        public string DomainPath
        {
            get { return TaskInfo.Url; }
        }

        public string Url
        {
            get { return DomainPath + "/" + Name; }
        }
    }

    /// <summary>A named symbol; Url and SymbolUrl are the same.</summary>
    public class SymbolInfo
    {
        internal SymbolData Data;

        public SymbolInfo(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }

        public string SymbolUrl
        {
            get { return Url; }
        }
    }

    public class RoutineInfo : SymbolInfo
    {
        public RoutineInfo(string name, ModuleInfo moduleInfo, SymbolType type)
            : base(name, moduleInfo.Url + "/" + name)
        {
            Type = type;
        }

        public SymbolType Type { get; private set; }
    }

    /// <summary>The properties of a declared symbol or routine parameter.</summary>
    public class SymbolData
    {
        public string DataType;
        public bool Local;
        public int ParameterNumber;
        public int AlternativeParameterNumber;
        public bool Required;
        public SymbolTransferMode Mode;
        public int Dimension;
    }

    public class RobSymbolDynamic
    {
        internal RobSymbolDynamic(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public struct SearchPropertiesLimited
    {
        public SymbolType Types;
        public SymbolSearchMethod Method;

        public static void ResetSearchProperties(out SearchPropertiesLimited properties)
        {
            properties = new SearchPropertiesLimited();
        }
    }

    public enum SymbolType
    {
        LocalProcDecl = 1,
        LocalFunc = 2,
        LocalTrapDecl = 4,
        LocalStandardRoutine = 8,
        Procedure = LocalProcDecl,
        Function = LocalFunc,
        Trap = LocalTrapDecl,
        Local = 0xFF,
    }

    /// <summary>Var, InOut and PersistentInOut share their values with IN, OUT | INOUT and PERSIN.</summary>
    public enum SymbolTransferMode
    {
        Default = 0,
        In = 1,
        Var = 2,
        IN = Var,
        OUT = 4,
        INOUT = 8,
        InOut = OUT | INOUT,
        PersistentInOut = 16,
        PERSIN = PersistentInOut,
    }

    public enum SymbolSearchMethod
    {
        FindAll,
        CaseInsensitive,
    }

    public enum ValidIdentifierResult
    {
        Valid = 0,
        OKAY = Valid,
        TooLong,
        Invalid,
    }

    public enum RobObjectListType
    {
        eMODULEDECL,
        ModuleMain,
        AllData,
    }

    [Flags]
    public enum ReplaceMode
    {
        Default = 0,
        Overwrite = 1,
        eReplaceIfOverlap = 2,
        eInsertAfter = 4,
        Skip = 8,
        RespectLockedModifiers = 16,
        UpdateTextPos = 32,
    }

    /// <summary>eQuery, Silent and Forced force a write past the program pointer.</summary>
    public enum QueryMode
    {
        eStandard,
        NotSilent,
        QueryNever,
        eQuery,
        Silent,
        Forced,
    }
}
