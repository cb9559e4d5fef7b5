/*
 * Drives the new-routine dialog the way the program editor opens it, and checks both what the
 * dialog shows and the exact RAPID text it writes. The constructor gives each test a fresh
 * program. Each test opens the dialog on MainModule with no routine and changes controls through
 * the harness. It then presses OK or Cancel and compares the module text. Message boxes and key
 * pads are answered in the order the dialog raises them, so each Answer or Type call must follow
 * the click that opens its form.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using Pendant = DRAVEVIO.Robotics.Tps.Windows.Forms;
using static DRAVEVIO.Robotics.Tps.Controls.Tests.Harness;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class AddRoutineTests
    {
        private const string MainUrl = "RAPID/T_ROB1/MainModule";

        /// <summary>
        /// xUnit builds a new instance for each test, so this load runs before every test. The
        /// three system modules carry NOVIEW, READONLY and VIEWONLY. The module list test shows
        /// that none of them is offered as a target.
        /// </summary>
        public AddRoutineTests()
        {
            Load("T_ROB1/MainModule.mod", MainModule, "T_ROB1/Tools.mod", Tools,
                "T_ROB1/Hidden.sys", "MODULE Hidden(SYSMODULE, NOVIEW)\nENDMODULE",
                "T_ROB1/Locked.sys", "MODULE Locked(READONLY)\nENDMODULE",
                "T_ROB1/Shown.sys", "MODULE Shown(VIEWONLY)\nENDMODULE");
        }

        /// <summary>
        /// The new procedure goes after ENDFUNC, the end of the last routine, and is indented with
        /// tabs. Its name then counts as taken, so a second dialog proposes Routine2.
        /// </summary>
        [Fact]
        public void OkWithTheDefaultsInsertsRoutine1AfterTheLastDeclaration()
        {
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            dialog.ActionItem.PerformClick();

            Assert.False(dialog.Visible);
            Assert.Equal(MainModule.Replace("  ENDFUNC\n", "  ENDFUNC\n\tPROC Routine1()\n\t\t<SMT>\n\tENDPROC\n"), Text(MainUrl));
            Assert.Equal("Routine1", dialog.RoutineName);
            Assert.Equal("Routine2", Open<TpsCtrlAddRoutine>(null).RoutineName);
        }

        [Fact]
        public void ProposedNameIsFreeInAnyCase()
        {
            // This replaces the constructor's program with one whose variable ROUTINE1 differs
            // from Routine1 only in case. The proposal skips to Routine2, and OK writes it without
            // a name-clash box.
            Load("T_ROB1/MainModule.mod", MainModule.Replace("ENDMODULE", "  VAR num ROUTINE1;\nENDMODULE"));
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            Assert.Equal("Routine2", dialog.RoutineName);
            dialog.ActionItem.PerformClick();
            Assert.False(BoxOpen());
            Assert.Contains("PROC Routine2()", Text(MainUrl));
        }

        [Fact]
        public void OpensWithTheDefaultsAndOnlyTheEditableModules()
        {
            // Only MainModule and Tools are listed. The data type stays num and disabled while the
            // routine type is index 0, which writes PROC.
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);

            Assert.Equal("New Routine - T_ROB1/MainModule", dialog.Text);
            Assert.Equal(0, Get<ComboBox>(dialog, "_cbRoutineType").SelectedIndex);
            Assert.Equal("No Parameters", Get<TextBox>(dialog, "_tbParameter").Text);
            Assert.Equal("num", Get<TextBox>(dialog, "_tbDataType").Text);
            Assert.False(Get<TextBox>(dialog, "_tbDataType").Enabled);
            Assert.False(Get<Button>(dialog, "_btDataType").Enabled);
            Assert.Equal("MainModule", dialog.SelectedModuleName);
            Assert.Equal(new[] { "MainModule", "Tools" }, dialog._cbModule.Items.Cast<string>());
        }

        [Fact]
        public void PadNameLocalFunctionWithErrorHandlerGoesIntoTheChosenModule()
        {
            // Index 1 writes a FUNC with the picked return type, and the local and error boxes add
            // LOCAL and an ERROR section. The routine goes below the PERS line of Tools, the
            // module chosen after opening, and MainModule keeps its loaded text.
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            Click(dialog, "_btName");
            Pendant.AlphaPad pad = Type("pick");
            // An accepted name closes the key pad.
            Assert.False(pad.Visible);
            Get<ComboBox>(dialog, "_cbRoutineType").SelectedIndex = 1;
            Click(dialog, "_btDataType");
            PickDataType("bool");
            Tick(dialog, "_cbLocalDeclaration", true);
            Tick(dialog, "_cbError", true);
            dialog.SelectedModuleName = "Tools";
            dialog.ActionItem.PerformClick();

            Assert.False(BoxOpen());
            Assert.False(dialog.Visible);
            Assert.Equal("MODULE Tools\n  PERS num speed := 100;\n\tLOCAL FUNC bool pick()\n\t\t<SMT>\n\t\tERROR\n\t\t\t<SMT>\n\tENDFUNC\nENDMODULE",
                Text("RAPID/T_ROB1/Tools"));
            Assert.Equal(MainModule, Text(MainUrl));
        }

        /// <summary>
        /// Each name is refused both from the key pad and when typed straight into the text box.
        /// The 33-character name is too long, endproc is refused in lower case, and MAIN clashes
        /// with main despite the case.
        /// </summary>
        [Theory]
        [InlineData("1pick", "not a valid name")]
        [InlineData("abcdefghijklmnopqrstuvwxyz0123456", "too long")]
        [InlineData("endproc", "reserved word")]
        [InlineData("MAIN", "already exists")]
        public void RefusedNamesKeepThePadAndTheDialogOpen(string name, string message)
        {
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            Click(dialog, "_btName");
            Pendant.AlphaPad pad = Type(name);
            // A refused name leaves the pad open under a message box, and cancelling the pad keeps
            // the proposed name.
            Assert.True(pad.Visible);
            Answer("OK", message);
            pad.CancelItem.PerformClick();
            Assert.Equal("Routine1", dialog.RoutineName);

            // Setting the text box directly skips the pad's check, so OK must refuse the name
            // itself and quote it in the box.
            Get<TextBox>(dialog, "_tbName").Text = name;
            dialog.ActionItem.PerformClick();
            Assert.Contains(name, BoxText(Box(message)));
            Answer("OK");
            Assert.True(dialog.Visible);
            Assert.Equal(MainModule, Text(MainUrl));
        }

        [Fact]
        public void ResultShowsTheDeclarationAndCloseComesBack()
        {
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            Pendant.MenuItem result = Get<Pendant.MenuItem>(dialog, "_miResult");
            // The result view shows the declaration with a one-space indent, and Windows line ends
            // are normalised before comparing. While it shows, OK and Result are disabled, and
            // Cancel returns to the main panel instead of closing.
            result.PerformClick();

            Assert.True(Get<Panel>(dialog, "_pnlResult").Visible);
            Assert.Equal("PROC Routine1()\n <SMT>\nENDPROC", Get<TextBox>(dialog, "_lbResultText").Text.Replace("\r\n", "\n"));
            Assert.False(dialog.ActionItem.Enabled);
            Assert.False(result.Enabled);

            dialog.CancelItem.PerformClick();
            Assert.True(dialog.Visible);
            Assert.False(Get<Panel>(dialog, "_pnlResult").Visible);
            Assert.True(dialog.MainPanel.Visible);
            Assert.True(dialog.ActionItem.Enabled);
            Assert.True(result.Enabled);
            Assert.Equal("Result...", result.Text);
        }

        [Fact]
        public void ShowFunctionProposesAFunctionOfThatType()
        {
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            // ShowFunction switches to a function of the given return type, proposes Function1 and
            // enables the data type field.
            dialog.ShowFunction("bool");

            Assert.Equal("Function1", dialog.RoutineName);
            Assert.Equal(1, Get<ComboBox>(dialog, "_cbRoutineType").SelectedIndex);
            Assert.True(Get<TextBox>(dialog, "_tbDataType").Enabled);
            dialog.ActionItem.PerformClick();
            Assert.Contains("\n\tFUNC bool Function1()\n\t\t<SMT>\n\tENDFUNC\n", Text(MainUrl));
        }

        [Fact]
        public void ProgramPointerQuestionCancelKeepsTheDialogAndOkWrites()
        {
            // With the program pointer in the target module, OK asks first. Cancel leaves the
            // dialog open and the text untouched.
            ControllerMemory.SetProgramPointer(MainUrl);
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            dialog.ActionItem.PerformClick();
            Answer("Cancel", "program pointer will be lost");
            Assert.True(dialog.Visible);
            Assert.Equal(MainModule, Text(MainUrl));

            dialog.ActionItem.PerformClick();
            Answer("OK", "program pointer will be lost");
            Assert.False(dialog.Visible);
            Assert.Contains("PROC Routine1()", Text(MainUrl));

            // After the first write, a fresh dialog's OK writes Routine2 without any question.
            Open<TpsCtrlAddRoutine>(null).ActionItem.PerformClick();
            Assert.False(BoxOpen());
            Assert.Contains("PROC Routine2()", Text(MainUrl));
        }

        [Fact]
        public void ProgramPointerQuestionOkWritesIntoTheChosenModule()
        {
            // The dialog opens on MainModule but targets Tools, where the pointer is, and the
            // question still comes up.
            ControllerMemory.SetProgramPointer("RAPID/T_ROB1/Tools");
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            dialog.SelectedModuleName = "Tools";
            dialog.ActionItem.PerformClick();
            Answer("OK", "program pointer will be lost");

            Assert.False(dialog.Visible);
            Assert.Equal("MODULE Tools\n  PERS num speed := 100;\n\tPROC Routine1()\n\t\t<SMT>\n\tENDPROC\nENDMODULE", Text("RAPID/T_ROB1/Tools"));
            Assert.Equal(MainModule, Text(MainUrl));
        }

        [Fact]
        public void CancelClosesAndWritesNothing()
        {
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            dialog.CancelItem.PerformClick();

            Assert.False(dialog.Visible);
            Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
            Assert.Equal(MainModule, Text(MainUrl));
        }
    }
}
