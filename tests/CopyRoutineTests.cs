/*
 * Checks the copy-routine dialog, which writes a renamed copy of an existing routine into a module
 * of a chosen task. A second task, T_ROB2, is loaded so the task list and cross-task name checks
 * can be tested. Each test opens the dialog on main or addOne in MainModule and compares the
 * target module's text afterwards.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using static DRAVEVIO.Robotics.Tps.Controls.Tests.Harness;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class CopyRoutineTests
    {
        private const string MainUrl = "RAPID/T_ROB1/MainModule";
        private const string ToolsUrl = "RAPID/T_ROB1/Tools";
        /// <summary>
        /// This is the copy of main as written, where the ERROR line is indented three spaces
        /// instead of the source's two.
        /// </summary>
        private const string Copy =
            "  PROC mainCopy()\n    VAR num i;\n    i := 1;\n    counter := counter + i;\n   ERROR\n    RETURN;\n  ENDPROC\n";

        public CopyRoutineTests()
        {
            Load("T_ROB1/MainModule.mod", MainModule, "T_ROB1/Tools.mod", Tools, "T_ROB2/Other.mod", Other);
        }

        [Fact]
        public void OkPastesTheCopyRightAfterTheRoutine()
        {
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            dialog.ActionItem.PerformClick();

            Assert.False(dialog.Visible);
            // The copy goes right after the source's ENDPROC, the only ENDPROC in MainModule.
            Assert.Equal(MainModule.Replace("  ENDPROC\n", "  ENDPROC\n" + Copy), Text(MainUrl));
        }

        [Fact]
        public void OpensWithAFreeNameAndTheTasks()
        {
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            Assert.Equal("mainCopy", dialog.RoutineName);
            Assert.Equal(new[] { "T_ROB1", "T_ROB2" }, Get<ComboBox>(dialog, "_cbTask").Items.Cast<string>());
            Assert.Equal("T_ROB1", Get<ComboBox>(dialog, "_cbTask").Text);
            Assert.Equal("MainModule", dialog.SelectedModuleName);

            // MAINCOPY clashes with mainCopy regardless of case, so the proposal becomes
            // mainCopy1.
            Load("T_ROB1/MainModule.mod", MainModule.Replace("ENDMODULE", "  VAR num MAINCOPY;\nENDMODULE"));
            Assert.Equal("mainCopy1", Open<TpsCtrlCopyRoutine>("main").RoutineName);
        }

        [Fact]
        public void WithoutTheErrorHandlerTheCopyHasNone()
        {
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            Tick(dialog, "_cbError", false);
            // Removing the handler asks first. Only the copy loses it, because the source main
            // keeps its ERROR section.
            Answer("Yes", "remove the error handler");
            dialog.ActionItem.PerformClick();

            Assert.Equal(MainModule.Replace("  ENDPROC\n", "  ENDPROC\n" + Copy.Replace("   ERROR\n    RETURN;\n", "")), Text(MainUrl));
        }

        [Fact]
        public void CopyGoesAfterTheLastDeclarationOfTheChosenModule()
        {
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            dialog.SelectedModuleName = "Tools";
            dialog.ActionItem.PerformClick();

            // In Tools the copy follows the PERS line, the last declaration there.
            Assert.Equal("MODULE Tools\n  PERS num speed := 100;\n" + Copy + "ENDMODULE", Text(ToolsUrl));
            Assert.Equal(MainModule, Text(MainUrl));
        }

        [Fact]
        public void AnotherTaskOffersItsModules()
        {
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            // Changing the task refills the module list, here with the only module of T_ROB2.
            Get<ComboBox>(dialog, "_cbTask").Text = "T_ROB2";
            Assert.Equal(new[] { "Other" }, dialog._cbModule.Items.Cast<string>());
            Assert.Equal("Other", dialog.SelectedModuleName);
            dialog.ActionItem.PerformClick();

            Assert.Equal(Other.Replace("ENDMODULE", Copy + "ENDMODULE"), Text("RAPID/T_ROB2/Other"));
            Assert.Equal(MainModule, Text(MainUrl));
        }

        [Fact]
        public void ATaskWithoutEditableModulesLeavesLaterTaskChoicesWorking()
        {
            // T_ROB3 holds only a NOVIEW system module, so its module list is empty. Choosing
            // T_ROB1 again refills the list and selects MainModule.
            Load("T_ROB1/MainModule.mod", MainModule, "T_ROB3/Service.sys", "MODULE Service(SYSMODULE, NOVIEW)\nENDMODULE");
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            ComboBox tasks = Get<ComboBox>(dialog, "_cbTask");
            tasks.Text = "T_ROB3";
            Assert.Empty(dialog._cbModule.Items);
            tasks.Text = "T_ROB1";
            Assert.Equal("MainModule", dialog.SelectedModuleName);
        }

        [Fact]
        public void FunctionCopyKeepsItsParameters()
        {
            Open<TpsCtrlCopyRoutine>("addOne").ActionItem.PerformClick();

            // Parameters are copied in the dialog's spacing, without the space after the first
            // comma.
            Assert.Equal(MainModule.Replace("  ENDFUNC\n", "  ENDFUNC\n  FUNC num addOneCopy(num a,\\num b | num c)\n    RETURN a + 1;\n  ENDFUNC\n"),
                Text(MainUrl));
        }

        /// <summary>
        /// counter is a variable and main a routine in T_ROB1, and work is a routine in T_ROB2.
        /// Each name is refused once its own task is chosen, and no module changes.
        /// </summary>
        [Theory]
        [InlineData("T_ROB1", "counter")]
        [InlineData("T_ROB1", "main")]
        [InlineData("T_ROB2", "work")]
        public void NamesInTheChosenTaskAreRefused(string task, string name)
        {
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            Get<ComboBox>(dialog, "_cbTask").Text = task;
            Get<TextBox>(dialog, "_tbName").Text = name;
            dialog.ActionItem.PerformClick();

            Answer("OK", name + " already exists");
            Assert.True(dialog.Visible);
            Assert.Equal(MainModule, Text(MainUrl));
            Assert.Equal(Other, Text("RAPID/T_ROB2/Other"));
        }

        [Fact]
        public void ProgramPointerQuestionOkCopiesAndCancelWritesNothing()
        {
            // The pointer is in Tools, the chosen target, so the question applies there.
            ControllerMemory.SetProgramPointer(ToolsUrl);
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            dialog.SelectedModuleName = "Tools";
            dialog.ActionItem.PerformClick();
            Answer("Cancel", "program pointer will be lost");
            Assert.Equal(Tools, Text(ToolsUrl));

            dialog.ActionItem.PerformClick();
            Answer("OK", "program pointer will be lost");
            Assert.False(dialog.Visible);
            Assert.Equal("MODULE Tools\n  PERS num speed := 100;\n" + Copy + "ENDMODULE", Text(ToolsUrl));
        }

        [Fact]
        public void CancelClosesAndWritesNothing()
        {
            TpsCtrlCopyRoutine dialog = Open<TpsCtrlCopyRoutine>("main");
            dialog.CancelItem.PerformClick();

            Assert.False(dialog.Visible);
            Assert.Equal(MainModule, Text(MainUrl));
        }
    }
}
