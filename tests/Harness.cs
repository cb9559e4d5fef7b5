// Helpers for the dialog tests: a program of the test's own, the controls a person would use,
// and the message boxes and key pads that the dialogs open.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Pendant = DRAVEVIO.Robotics.Tps.Windows.Forms;
using BindingFlags = System.Reflection.BindingFlags;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    internal static class Harness
    {
        public const string MainModule =
            "MODULE MainModule\n" +
            "  VAR num counter := 0;\n" +
            "  PROC main()\n" +
            "    VAR num i;\n" +
            "    i := 1;\n" +
            "    counter := counter + i;\n" +
            "  ERROR\n" +
            "    RETURN;\n" +
            "  ENDPROC\n" +
            "  FUNC num addOne(num a, \\num b | num c)\n" +
            "    RETURN a + 1;\n" +
            "  ENDFUNC\n" +
            "ENDMODULE";

        public const string Tools = "MODULE Tools\n  PERS num speed := 100;\nENDMODULE";

        public const string Other = "MODULE Other\n  PROC work()\n    WaitTime 1;\n  ENDPROC\nENDMODULE";

        /// <summary>Loads a program of "task/file" and text pairs, after hiding what earlier tests left open.</summary>
        public static void Load(params string[] fileAndText)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Hide();
            }
            string folder = Path.Combine(Path.GetTempPath(), "rapid-" + Guid.NewGuid().ToString("N"));
            for (int i = 0; i < fileAndText.Length; i += 2)
            {
                string path = Path.Combine(folder, fileAndText[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, fileAndText[i + 1]);
            }
            ControllerMemory.Load(folder);
        }

        public static string Text(string moduleUrl)
        {
            return ControllerMemory.GetModuleText(moduleUrl);
        }

        public static Task GetTask(string name)
        {
            return new Task(new Rapid().Tasks.First(t => t.Name == name));
        }

        public static Module GetModule(Task task, string name)
        {
            return new Module(task.Modules.First(m => m.Name == name));
        }

        /// <summary>Opens a routine dialog the way the program editor does.</summary>
        public static T Open<T>(string routine, string module = "MainModule") where T : TpsCtrlRoutineDeclaration, new()
        {
            Task task = GetTask("T_ROB1");
            Module mod = GetModule(task, module);
            T dialog = new T();
            RoutineInfo info = routine == null ? null : mod.Routines.First(r => r.Name == routine);
            TpsCtrlAddRoutine add = dialog as TpsCtrlAddRoutine;
            if (add != null) add.Init(mod);
            else dialog.Init(info, mod);
            dialog.ActiveRapidScope(task, mod.Info, info);
            dialog.ShowMe(null);
            return dialog;
        }

        /// <summary>A field of the dialog, declared on it or on a base class.</summary>
        public static T Get<T>(object owner, string field)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                System.Reflection.FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null) return (T)info.GetValue(owner);
            }
            throw new MissingFieldException(field);
        }

        public static void Click(object owner, string field)
        {
            Get<System.Windows.Forms.Button>(owner, field).PerformClick();
        }

        /// <summary>Ticks or clears a check box as a tap on it does (which sets its CheckState).</summary>
        public static void Tick(object owner, string field, bool on)
        {
            Get<CheckBox>(owner, field).CheckState = on ? CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>The open message box, whose text must contain the given words.</summary>
        public static Pendant.GTPUMessageBox Box(string contains = "")
        {
            Pendant.GTPUMessageBox box = Application.OpenForms.OfType<Pendant.GTPUMessageBox>().LastOrDefault(b => b.Visible);
            Assert.True(box != null, "no message box is open");
            Assert.Contains(contains, BoxText(box));
            return box;
        }

        public static string BoxText(Pendant.GTPUMessageBox box)
        {
            return box.Controls.OfType<Label>().First().Text;
        }

        public static bool BoxOpen()
        {
            return Application.OpenForms.OfType<Pendant.GTPUMessageBox>().Any(b => b.Visible);
        }

        public static void Answer(string button, string contains = "")
        {
            Box(contains).Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == button).PerformClick();
        }

        public static Pendant.AlphaPad Pad()
        {
            return Application.OpenForms.OfType<Pendant.AlphaPad>().Last(p => p.Visible);
        }

        /// <summary>Types a name on the open key pad and presses its OK.</summary>
        public static Pendant.AlphaPad Type(string name)
        {
            Pendant.AlphaPad pad = Pad();
            pad.SelectedText = name;
            pad.ActionItem.PerformClick();
            return pad;
        }

        /// <summary>Selects a row of a list and activates it, as a tap on the row does.</summary>
        public static void Activate(System.Windows.Forms.ListView list, int row)
        {
            ((Pendant.ListView)list).SelectedIndex = row;
            typeof(System.Windows.Forms.ListView).GetMethod("OnItemActivate", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(list, new object[] { EventArgs.Empty });
        }

        /// <summary>Picks a type in the open data type dialog and presses its OK.</summary>
        public static void PickDataType(string type)
        {
            DataTypeDialog dialog = Application.OpenForms.OfType<DataTypeDialog>().Last(d => d.Visible);
            Pendant.ListView list = Get<Pendant.ListView>(dialog, "_lvDataType");
            list.SelectedIndex = list.Items.Cast<ListViewItem>().ToList().FindIndex(i => i.Text == type);
            dialog.ActionItem.PerformClick();
        }

        public static Pendant.MenuItem Item(Pendant.Menu menu, string text)
        {
            return menu.MenuItems.First(i => i.Text == text);
        }
    }
}
