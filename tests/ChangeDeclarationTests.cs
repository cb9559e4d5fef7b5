/*
 * Opens the declaration dialog on an existing routine and checks that OK rewrites only its
 * declaration row and handler sections. The program is MainModule with a TRAP appended, so a
 * procedure, a function and a trap can each be opened by name. Expected texts are built by
 * replacing one piece of that program. The comparison therefore fails if anything else in the
 * module moves.
 */
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using static DRAVEVIO.Robotics.Tps.Controls.Tests.Harness;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class ChangeDeclarationTests
    {
        private const string MainUrl = "RAPID/T_ROB1/MainModule";
        /// <summary>
        /// This is all of main as loaded, used as the piece that the expected texts replace.
        /// </summary>
        private const string Main =
            "  PROC main()\n    VAR num i;\n    i := 1;\n    counter := counter + i;\n  ERROR\n    RETURN;\n  ENDPROC\n";
        private static readonly string Program = MainModule.Replace("ENDMODULE", "  TRAP onStop\n    StopMove;\n  ENDTRAP\nENDMODULE");

        public ChangeDeclarationTests()
        {
            Load("T_ROB1/MainModule.mod", Program, "T_ROB1/Tools.mod", Tools);
        }

        /// <summary>
        /// Narrows the harness field lookup to check boxes. It overloads, rather than hides, the
        /// harness Box that finds a message box.
        /// </summary>
        private static CheckBox Box(TpsCtrlChangeDeclaration dialog, string field)
        {
            return Get<CheckBox>(dialog, field);
        }

        [Fact]
        public void LocalAndUndoChangeOnlyTheRoutine()
        {
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("main");
            Tick(dialog, "_cbLocalDeclaration", true);
            Tick(dialog, "_cbUndo", true);
            dialog.ActionItem.PerformClick();

            Assert.False(dialog.Visible);
            // LOCAL is added to the row. An UNDO section with a placeholder follows the existing
            // ERROR handler, indented three spaces.
            Assert.Equal(Program.Replace(Main,
                "  LOCAL PROC main()\n    VAR num i;\n    i := 1;\n    counter := counter + i;\n  ERROR\n    RETURN;\n   UNDO\n    <SMT>\n  ENDPROC\n"),
                Text(MainUrl));
        }

        [Fact]
        public void OpensOnTheRoutineAsItIsWithoutAsking()
        {
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("main");

            Assert.EndsWith("T_ROB1/MainModule/main", dialog.Text);
            Assert.Equal("main", dialog.RoutineName);
            Assert.False(Get<TextBox>(dialog, "_tbName").Enabled);
            Assert.False(Get<Button>(dialog, "_btName").Enabled);
            Assert.Equal(0, Get<ComboBox>(dialog, "_cbRoutineType").SelectedIndex);
            Assert.Equal("No Parameters", Get<TextBox>(dialog, "_tbParameter").Text);
            Assert.False(Box(dialog, "_cbLocalDeclaration").Checked);
            // This box is ticked because main already has an ERROR section.
            Assert.True(Box(dialog, "_cbError").Checked);
            Assert.False(Box(dialog, "_cbBackward").Checked);
            Assert.False(Box(dialog, "_cbUndo").Checked);
            Assert.False(BoxOpen());
        }

        [Fact]
        public void UncheckingTheErrorHandlerAsksFirst()
        {
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("main");
            Tick(dialog, "_cbError", false);
            // Answering No puts the tick back.
            Answer("No", "remove the error handler");
            Assert.True(Box(dialog, "_cbError").Checked);

            Tick(dialog, "_cbError", false);
            Answer("Yes", "remove the error handler");
            dialog.ActionItem.PerformClick();
            // After Yes and OK, the ERROR line and its RETURN are gone.
            Assert.Equal(Program.Replace(Main, "  PROC main()\n    VAR num i;\n    i := 1;\n    counter := counter + i;\n  ENDPROC\n"), Text(MainUrl));
        }

        [Fact]
        public void FunctionGetsItsNewReturnType()
        {
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("addOne");
            Assert.Equal(1, Get<ComboBox>(dialog, "_cbRoutineType").SelectedIndex);
            // The parameter text joins entries with ',' and alternatives with ' | '. The rewritten
            // row takes this text, so the space after the first comma in the loaded row is lost.
            Assert.Equal("num a,\\num b | num c", Get<TextBox>(dialog, "_tbParameter").Text);
            Assert.Equal("num", Get<TextBox>(dialog, "_tbDataType").Text);
            Click(dialog, "_btDataType");
            PickDataType("dnum");
            dialog.ActionItem.PerformClick();

            Assert.Equal(Program.Replace("  FUNC num addOne(num a, \\num b | num c)\n", "  FUNC dnum addOne(num a,\\num b | num c)\n"), Text(MainUrl));
        }

        [Fact]
        public void FunctionKeepsItsErrorHandler()
        {
            // This reloads with an ERROR section in addOne. The function opens with the box
            // ticked, and making it local keeps the handler body.
            Load("T_ROB1/MainModule.mod", Program.Replace("    RETURN a + 1;\n", "    RETURN a + 1;\n  ERROR\n    RETURN 0;\n"));
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("addOne");
            Assert.True(Get<CheckBox>(dialog, "_cbError").Checked);
            Tick(dialog, "_cbLocalDeclaration", true);
            dialog.ActionItem.PerformClick();

            Assert.Contains("\n  LOCAL FUNC num addOne(num a,\\num b | num c)\n    RETURN a + 1;\n  ERROR\n    RETURN 0;\n  ENDFUNC\n", Text(MainUrl));
        }

        [Fact]
        public void TrapHasNoParametersOrReturnTypeAndCanBeMadeLocal()
        {
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("onStop");
            // Index 2 is a trap, so the parameter and return type controls are disabled.
            Assert.Equal(2, Get<ComboBox>(dialog, "_cbRoutineType").SelectedIndex);
            Assert.False(Get<Button>(dialog, "_btParameters").Enabled);
            Assert.False(Get<TextBox>(dialog, "_tbParameter").Enabled);
            Assert.False(Get<Button>(dialog, "_btDataType").Enabled);
            Tick(dialog, "_cbLocalDeclaration", true);
            dialog.ActionItem.PerformClick();

            Assert.Equal(Program.Replace("  TRAP onStop\n", "  LOCAL TRAP onStop\n"), Text(MainUrl));
        }

        [Fact]
        public void NewParameterChangesOnlyTheDeclarationRow()
        {
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("main");
            Click(dialog, "_btParameters");
            ArgumentsDialog parameters = Get<ArgumentsDialog>(dialog, "_argDialog");
            // Add is a submenu whose Add parameter item opens a key pad for the name. The new
            // parameter is written as num count.
            Item(parameters.Menu, "Add").PerformClick();
            Item(Item(parameters.Menu, "Add"), "Add parameter").PerformClick();
            Type("count");
            parameters.ActionItem.PerformClick();
            dialog.ActionItem.PerformClick();

            Assert.Equal(Program.Replace("  PROC main()\n", "  PROC main(num count)\n"), Text(MainUrl));
        }

        [Fact]
        public void ProgramPointerQuestionCancelWritesNothingAndOkWrites()
        {
            ControllerMemory.SetProgramPointer(MainUrl);
            TpsCtrlChangeDeclaration dialog = Open<TpsCtrlChangeDeclaration>("main");
            Tick(dialog, "_cbLocalDeclaration", true);
            dialog.ActionItem.PerformClick();
            // Cancel on the program pointer question writes nothing, and OK then writes the
            // change.
            Answer("Cancel", "program pointer will be lost");
            Assert.Equal(Program, Text(MainUrl));

            dialog.ActionItem.PerformClick();
            Answer("OK", "program pointer will be lost");
            Assert.False(dialog.Visible);
            Assert.Contains("\n  LOCAL PROC main()\n", Text(MainUrl));
        }
    }
}
