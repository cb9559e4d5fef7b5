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
        private static readonly Dictionary<string, List<string>> _moduleUrls = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, string> _moduleTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static string _programPointerModuleUrl;

        /// <summary>Replaces the program in memory with the one in the folder.</summary>
        public static void Load(string programFolder)
        {
            _tasks.Clear();
            _moduleUrls.Clear();
            _moduleTexts.Clear();
            _programPointerModuleUrl = null;
            foreach (string taskFolder in Directory.GetDirectories(programFolder).OrderBy(d => d, StringComparer.Ordinal))
            {
                TaskInfo task = new TaskInfo(Path.GetFileName(taskFolder));
                List<string> urls = new List<string>();
                foreach (string file in Directory.GetFiles(taskFolder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (extension == ".mod" || extension == ".sys")
                    {
                        string text = File.ReadAllText(file).Replace("\r\n", "\n");
                        string url = task.Url + "/" + RapidParser.Parse(text).Name;
                        urls.Add(url);
                        _moduleTexts[url] = text;
                    }
                }
                _tasks.Add(task);
                _moduleUrls[task.Name] = urls;
            }
        }

        public static string GetModuleText(string moduleUrl)
        {
            string text;
            if (!_moduleTexts.TryGetValue(moduleUrl, out text))
            {
                throw Module.NotFound(moduleUrl);
            }
            return text;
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
            foreach (string url in _moduleUrls[task.Name])
            {
                ParsedModule parsed = RapidParser.Parse(_moduleTexts[url]);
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
            if (!_moduleTexts.ContainsKey(moduleUrl))
            {
                throw Module.NotFound(moduleUrl);
            }
            if (string.Equals(_programPointerModuleUrl, moduleUrl, StringComparison.OrdinalIgnoreCase))
            {
                if (!force)
                {
                    throw new GeneralException((int)ReturnCodeRobAPI.MsgBoxingOverwrite,
                        "The program pointer will be lost: " + moduleUrl, null);
                }
                _programPointerModuleUrl = null;
            }
            _moduleTexts[moduleUrl] = text;
        }
    }
}
