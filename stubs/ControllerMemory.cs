// Stand-in for the robot controller's RAPID program memory, which the pendant SDK reaches over
// the controller link. It holds the program in memory: Load reads it from a folder (one
// sub-folder per task, named as the task; one .mod or .sys file per module), GetModuleText reads
// a module's whole text back, and SetProgramPointer puts the program pointer in a module or, with
// null, takes it away. Everything else the SDK objects compute from the module texts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public static class ControllerMemory
    {
        private static readonly List<TaskInfo> _tasks = new List<TaskInfo>();
        private static readonly Dictionary<string, List<string>> _moduleTexts = new Dictionary<string, List<string>>();
        private static string _programPointerModuleUrl;

        /// <summary>Replaces the program in memory with the one in the folder.</summary>
        public static void Load(string programFolder)
        {
            _tasks.Clear();
            _moduleTexts.Clear();
            _programPointerModuleUrl = null;
            foreach (string taskFolder in Directory.GetDirectories(programFolder).OrderBy(d => d, StringComparer.Ordinal))
            {
                TaskInfo task = new TaskInfo(Path.GetFileName(taskFolder));
                List<string> texts = new List<string>();
                foreach (string file in Directory.GetFiles(taskFolder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (extension == ".mod" || extension == ".sys")
                    {
                        texts.Add(File.ReadAllText(file).Replace("\r\n", "\n"));
                    }
                }
                _tasks.Add(task);
                _moduleTexts[task.Name] = texts;
            }
        }

        public static string GetModuleText(string moduleUrl)
        {
            List<string> texts;
            int index = Find(moduleUrl, out texts);
            return texts[index];
        }

        public static void SetProgramPointer(string moduleUrl)
        {
            _programPointerModuleUrl = moduleUrl;
        }

        internal static TaskInfo[] Tasks
        {
            get { return _tasks.ToArray(); }
        }

        internal static ModuleInfo[] Modules(TaskInfo task)
        {
            List<ModuleInfo> modules = new List<ModuleInfo>();
            foreach (string text in _moduleTexts[task.Name])
            {
                ParsedModule parsed = RapidParser.Parse(text);
                modules.Add(new ModuleInfo(parsed.Name, task, parsed.Attributes));
            }
            return modules.ToArray();
        }

        /// <summary>
        /// Replaces the text of a module. A write into the module that holds the program pointer
        /// throws MsgBoxingOverwrite and changes nothing, unless it is forced: then the pointer is
        /// gone.
        /// </summary>
        internal static void SetModuleText(string moduleUrl, string text, bool force)
        {
            List<string> texts;
            int index = Find(moduleUrl, out texts);
            if (string.Equals(_programPointerModuleUrl, moduleUrl, StringComparison.OrdinalIgnoreCase))
            {
                if (!force)
                {
                    throw new GeneralException((int)ReturnCodeRobAPI.MsgBoxingOverwrite,
                        "The program pointer will be lost: " + moduleUrl, null);
                }
                _programPointerModuleUrl = null;
            }
            texts[index] = text;
        }

        private static int Find(string moduleUrl, out List<string> texts)
        {
            string[] parts = moduleUrl.Split('/');
            if (parts.Length == 3 && _moduleTexts.TryGetValue(parts[1], out texts))
            {
                for (int i = 0; i < texts.Count; i++)
                {
                    if (string.Equals(RapidParser.Parse(texts[i]).Name, parts[2], StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            throw Module.NotFound(moduleUrl);
        }
    }
}
