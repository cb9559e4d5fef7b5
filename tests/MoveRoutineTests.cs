/*
 * Checks the move-routine dialog, which cuts a routine from its module and pastes it into a chosen
 * module of a task. Only the task and the module can be changed. Each test opens the dialog on
 * main in MainModule. It compares both the source and the target texts after OK and any program
 * pointer question.
 */
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using static DRAVEVIO.Robotics.Tps.Controls.Tests.Harness;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class MoveRoutineTests
    {
        private const string MainUrl = "RAPID/T_ROB1/MainModule";
        private const string ToolsUrl = "RAPID/T_ROB1/Tools";
        private const string Main =
            "  PROC main()\n    VAR num i;\n    i := 1;\n    counter := counter + i;\n  ERROR\n    RETURN;\n  ENDPROC\n";
        /// <summary>
        /// This is Tools after the move: main follows the PERS line, then an empty line comes
        /// before ENDMODULE.
        /// </summary>
        private static readonly string MovedTools = "MODULE Tools\n  PERS num speed := 100;\n" + Main + "\nENDMODULE";

        public MoveRoutineTests()
        {
            Load("T_ROB1/MainModule.mod", MainModule, "T_ROB1/Tools.mod", Tools, "T_ROB2/Other.mod", Other);
        }

        [Fact]
        public void MovesTheRoutineBelowTheDataOfTheChosenModule()
        {
            TpsCtrlMoveRoutine dialog = Open<TpsCtrlMoveRoutine>("main");
            dialog.ModuleComboBox.Text = "Tools";
            dialog.ActionItem.PerformClick();

            Assert.False(dialog.Visible);
            Assert.Equal(MainModule.Replace(Main, ""), Text(MainUrl));
            Assert.Equal(MovedTools, Text(ToolsUrl));
        }

        [Fact]
        public void OnlyTheTaskAndModuleCanBeChosen()
        {
            TpsCtrlMoveRoutine dialog = Open<TpsCtrlMoveRoutine>("main");

            Assert.Equal("main", dialog.RoutineName);
            Assert.True(Get<ComboBox>(dialog, "_cbTask").Enabled);
            Assert.True(dialog.ModuleComboBox.Enabled);
            // Every other label, field and button is disabled, and the field name serves as the
            // assertion message.
            foreach (string field in new[] { "_tbName", "_btName", "_cbRoutineType", "_tbParameter", "_btParameters", "_tbDataType",
                "_btDataType", "_cbLocalDeclaration", "_cbError", "_cbUndo", "_cbBackward", "_lbName", "_lbType", "_lbParameters",
                "_lbDataType", "_lbLocalDeclaration", "_lbError", "_lbUndo", "_lbBackward" })
            {
                Assert.False(Get<Control>(dialog, field).Enabled, field);
            }
        }

        [Fact]
        public void InAModuleWithoutDataTheRoutineFollowsTheModuleRow()
        {
            TpsCtrlMoveRoutine dialog = Open<TpsCtrlMoveRoutine>("main");
            Get<ComboBox>(dialog, "_cbTask").Text = "T_ROB2";
            Assert.Equal("Other", dialog.SelectedModuleName);
            dialog.ActionItem.PerformClick();

            // Other has no data, so main goes straight after the MODULE row, with an empty line
            // before work.
            Assert.Equal(Other.Replace("MODULE Other\n", "MODULE Other\n" + Main + "\n"), Text("RAPID/T_ROB2/Other"));
            Assert.Equal(MainModule.Replace(Main, ""), Text(MainUrl));
        }

        [Fact]
        public void NothingChangedWarnsThatTheProgramPointerWillBeReset()
        {
            TpsCtrlMoveRoutine dialog = Open<TpsCtrlMoveRoutine>("main");
            // Keeping MainModule as the target asks whether to reset the program pointer. No keeps
            // the dialog open, and Yes closes it with both modules unchanged.
            dialog.ActionItem.PerformClick();
            Answer("No", "program pointer will be reset");
            Assert.True(dialog.Visible);

            dialog.ActionItem.PerformClick();
            Answer("Yes", "program pointer will be reset");
            Assert.False(dialog.Visible);
            Assert.Equal(MainModule, Text(MainUrl));
            Assert.Equal(Tools, Text(ToolsUrl));
        }

        /// <summary>
        /// The two tests below share this setup. The pointer sits in the target, so OK stops at a
        /// question while the dialog stays visible.
        /// </summary>
        private static void MoveIntoToolsWithTheProgramPointerThere(string answer)
        {
            ControllerMemory.SetProgramPointer(ToolsUrl);
            TpsCtrlMoveRoutine dialog = Open<TpsCtrlMoveRoutine>("main");
            dialog.ModuleComboBox.Text = "Tools";
            dialog.ActionItem.PerformClick();
            Assert.True(dialog.Visible);
            Answer(answer, "program pointer will be lost");
        }

        [Fact]
        public void ProgramPointerQuestionOkPastesTheRoutine()
        {
            MoveIntoToolsWithTheProgramPointerThere("OK");

            Assert.Equal(MainModule.Replace(Main, ""), Text(MainUrl));
            Assert.Equal(MovedTools, Text(ToolsUrl));
        }

        [Fact]
        public void ProgramPointerQuestionCancelPutsTheRoutineBack()
        {
            // Cancel leaves both modules as loaded, so the routine taken from MainModule is back
            // in place.
            MoveIntoToolsWithTheProgramPointerThere("Cancel");

            Assert.Equal(MainModule, Text(MainUrl));
            Assert.Equal(Tools, Text(ToolsUrl));
        }
    }
}
