// Does the program editor's part for the routine dialogs: loads a program, opens one dialog on
// the first module of the first task, and prints every module once the dialog has closed.
// Usage: Example.exe <add|change|copy|move> [routine] [program folder]
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;

internal static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the thread that shows the dialog and runs
    /// its message loop.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        // When no job is given, job is empty, so the switch below falls to its default case and
        // the program exits with code 2.
        string job = args.Length > 0 ? args[0] : string.Empty;
        string routineName = args.Length > 1 ? args[1] : "main";
        // Without a third argument, the program folder is a folder named program three levels
        // above the executable's base directory.
        string folder = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../program");
        ControllerMemory.Load(folder);

        Task task = new Task(new Rapid().Tasks[0]);
        ModuleInfo moduleInfo = task.Modules[0];
        Module module = new Module(moduleInfo);
        // FirstOrDefault gives null when no routine has this name; == compares case-sensitively,
        // so "Main" does not match "main".
        RoutineInfo routineInfo = module.Routines.FirstOrDefault(r => r.Name == routineName);
        TpsCtrlRoutineDeclaration dialog;
        switch (job)
        {
            case "add":
                TpsCtrlAddRoutine addRoutine = new TpsCtrlAddRoutine();
                addRoutine.Init(module);
                dialog = addRoutine;
                // For add, the dialog is set up with the module alone, and any routine found by
                // name is dropped, so ActiveRapidScope below gets null.
                routineInfo = null;
                break;
            case "change":
                dialog = new TpsCtrlChangeDeclaration();
                break;
            case "copy":
                dialog = new TpsCtrlCopyRoutine();
                break;
            case "move":
                dialog = new TpsCtrlMoveRoutine();
                break;
            default:
                Console.Error.WriteLine("usage: Example.exe <add|change|copy|move> [routine] [program folder]");
                return 2;
        }
        // Every job except add needs an existing routine; a name that matched nothing ends the run
        // with exit code 2 before any dialog is shown.
        if (job != "add")
        {
            if (routineInfo == null)
            {
                Console.Error.WriteLine("no routine {0} in {1}", routineName, moduleInfo.Name);
                return 2;
            }
            dialog.Init(routineInfo, module);
        }
        dialog.ActiveRapidScope(task, moduleInfo, routineInfo);
        ApplicationContext loop = new ApplicationContext();
        // Closing the dialog calls ExitThread, which ends the loop, so Application.Run returns and
        // the listing below runs only after the dialog has closed.
        dialog.Closed += (sender, e) => loop.ExitThread();
        dialog.ShowMe(null);
        // With no main form, this ApplicationContext keeps processing messages until ExitThread is
        // called from the Closed handler.
        Application.Run(loop);

        // The listing covers every task, not only the first one the dialog was opened on, and
        // fetches each module's text by its Url.
        foreach (TaskInfo taskInfo in new Rapid().Tasks)
        {
            foreach (ModuleInfo info in new Task(taskInfo).Modules)
            {
                Console.WriteLine("--- {0}", info.Url);
                Console.WriteLine(ControllerMemory.GetModuleText(info.Url));
            }
        }
        return 0;
    }
}
