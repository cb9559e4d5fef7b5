/*
 * Tests drive the add-routine dialog's parameter editor through the shared harness, as user steps.
 * Each test loads MainModule, with a point2 record added, and Tools. It then opens a fresh
 * TpsCtrlAddRoutine and clicks its parameters button to reach the nested ArgumentsDialog.
 * Parameters are added through the Add menu and the alpha pad, and edited through list rows. The
 * tests check the tree, the parameter text shown in the routine dialog and the PROC line written
 * into the module. One test calls ArgumentNumberInfo.Emit directly to check the same text rules
 * without the UI.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using Pendant = DRAVEVIO.Robotics.Tps.Windows.Forms;
using static DRAVEVIO.Robotics.Tps.Controls.Tests.Harness;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class ParameterDialogTests
    {
        private readonly TpsCtrlAddRoutine _routineDialog;

        public ParameterDialogTests()
        {
            // point2 is inserted just before ENDMODULE so a user-defined record type is in scope;
            // the return-type test expects to find it in the type list.
            Load("T_ROB1/MainModule.mod", MainModule.Replace("ENDMODULE", "  RECORD point2\n    num x;\n    num y;\n  ENDRECORD\nENDMODULE"),
                "T_ROB1/Tools.mod", Tools);
            // xUnit builds a new instance for every test, so each test starts with freshly loaded
            // modules and its own routine dialog.
            _routineDialog = Open<TpsCtrlAddRoutine>(null);
        }

        private ArgumentsDialog OpenParameters()
        {
            Click(_routineDialog, "_btParameters");
            // The arguments dialog is read from the routine dialog's _argDialog field after the
            // click; the cancel test shows the same instance comes back on reopening.
            return Get<ArgumentsDialog>(_routineDialog, "_argDialog");
        }

        private static Pendant.MenuItem AddMenu(ArgumentsDialog dialog, string entry)
        {
            Pendant.MenuItem add = Item(dialog.Menu, "Add");
            // Add is clicked first so its submenu is populated; the entry is returned unclicked so
            // callers can also check Enabled.
            add.PerformClick();
            return Item(add, entry);
        }

        private static void Add(ArgumentsDialog dialog, string entry)
        {
            AddMenu(dialog, entry).PerformClick();
            // Typing the pad's own selected text accepts the proposed default name, so successive
            // parameters come out as param0, param1, param2.
            Type(Pad().SelectedText);
        }

        private static TreeView Tree(ArgumentsDialog dialog)
        {
            return Get<TreeView>(dialog, "treeView1");
        }

        private static void Select(ArgumentsDialog dialog, TreeNode node)
        {
            Tree(dialog).SelectedNode = node;
        }

        private static void SetRow(ArgumentsDialog dialog, int row, string comboField, int index)
        {
            Activate(Get<ListView>(dialog, "listView"), row);
            Get<ComboBox>(dialog, comboField).SelectedIndex = index;
        }

        private static string[] Values(ArgumentsDialog dialog)
        {
            // Column 2 holds each property row's value. In the first test, row 1 is the data type,
            // row 5 the mode and row 6 the dimension.
            return Get<ListView>(dialog, "listView").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
        }

        private string ParameterText
        {
            get { return Get<TextBox>(_routineDialog, "_tbParameter").Text; }
        }

        [Fact]
        public void ParametersWithModeDimensionAndAlternativeReachTheDeclaration()
        {
            ArgumentsDialog dialog = OpenParameters();
            AddMenu(dialog, "Add parameter").PerformClick();
            Assert.Equal("param0", Pad().SelectedText);
            // A trailing space is typed here, yet the declaration later still reads param0.
            Type("param0 ");
            Add(dialog, "Add optional parameter");
            Add(dialog, "Add optional mutually exclusive parameter");

            // The mutually exclusive parameter is created under param1, so it is a child node of
            // the optional parameter rather than a root.
            TreeNode param0 = Tree(dialog).Nodes[0], param1 = Tree(dialog).Nodes[1], param2 = param1.Nodes[0];
            Select(dialog, param0);
            Assert.Equal(new[] { "param0", "num", "1", "0", "True", "In", "0" }, Values(dialog));
            Select(dialog, param1);
            Assert.Equal(new[] { "param1", "num", "2", "1", "False" }, Values(dialog).Take(5));
            Select(dialog, param2);
            Assert.Equal(new[] { "param2", "num", "2", "2", "False" }, Values(dialog).Take(5));

            Select(dialog, param0);
            // Mode index 2 is Var and dimension index 1 gives one open dimension, producing VAR
            // and {*} in the text below.
            SetRow(dialog, 5, "_cbParamMode", 2);
            SetRow(dialog, 6, "_cbDimension", 1);
            Select(dialog, param2);
            Activate(Get<ListView>(dialog, "listView"), 1);
            PickDataType("switch");
            dialog.ActionItem.PerformClick();

            Assert.False(dialog.Visible);
            // The optional group gets a single leading backslash, its alternatives are joined by "
            // | ", and argument groups are separated by commas.
            Assert.Equal("VAR num param0{*},\\num param1 | switch param2", ParameterText);
            _routineDialog.ActionItem.PerformClick();
            Assert.Contains("\n\tPROC Routine1(VAR num param0{*},\\num param1 | switch param2)\n", Text("RAPID/T_ROB1/MainModule"));
        }

        [Fact]
        public void ParameterTextJoinsAlternativesAndDimensions()
        {
            // AltNo 1 heads the group and the others are added as its alternatives. Dimensions 2
            // emits {*,*}, and InOut on b emits INOUT.
            ArgumentNumberInfo slot = new ArgumentNumberInfo { Name = "a", DataType = "num", AltNo = 1, Dimensions = 2 };
            slot.Add(new ArgumentNumberInfo { Name = "b", DataType = "num", AltNo = 2, Mode = SymbolTransferMode.InOut });
            slot.Add(new ArgumentNumberInfo { Name = "c", DataType = "pose", AltNo = 3 });

            Assert.Equal("\\num a{*,*} | INOUT num b | pose c", slot.Emit());
        }

        [Theory]
        [InlineData(0, "In", "num param0")]
        [InlineData(1, "InOut", "INOUT num param0")]
        [InlineData(3, "PersistentInOut", "PERS num param0")]
        public void ModeWritesItsKeyword(int mode, string row, string expected)
        {
            ArgumentsDialog dialog = OpenParameters();
            Add(dialog, "Add parameter");
            SetRow(dialog, 5, "_cbParamMode", 2);
            Assert.Equal("Var", Values(dialog)[5]);
            SetRow(dialog, 5, "_cbParamMode", mode);
            Assert.Equal(row, Values(dialog)[5]);
            dialog.ActionItem.PerformClick();

            Assert.Equal(expected, ParameterText);
        }

        [Fact]
        public void DownMovesAParameterAndDeleteAsksFirst()
        {
            ArgumentsDialog dialog = OpenParameters();
            Add(dialog, "Add parameter");
            Add(dialog, "Add optional parameter");
            Add(dialog, "Add optional mutually exclusive parameter");
            TreeNode param0 = Tree(dialog).Nodes[0], param1 = Tree(dialog).Nodes[1];
            Select(dialog, param0);
            Select(dialog, param1.Nodes[0]);
            // Down is disabled while an alternative inside a group is selected.
            Assert.False(Get<Pendant.MenuItem>(dialog, "miDownArrow").Enabled);

            Select(dialog, param0);
            Get<Pendant.MenuItem>(dialog, "miDownArrow").PerformClick();
            Assert.Same(param1, Tree(dialog).Nodes[0]);
            // After moving, argument numbers are renumbered by position: the whole param1 group,
            // child included, becomes 1 and param0 becomes 2.
            Assert.Equal(1, ((ArgumentNumberInfo)param1.Tag).ArgNo);
            Assert.Equal(1, ((ArgumentNumberInfo)param1.Nodes[0].Tag).ArgNo);
            Assert.Equal(2, ((ArgumentNumberInfo)param0.Tag).ArgNo);

            Select(dialog, param1);
            Item(dialog.Menu, "Delete").PerformClick();
            // Answering No keeps both nodes. Yes removes the group, and param0 is renumbered back
            // to 1.
            Answer("No", "delete");
            Assert.Equal(2, Tree(dialog).Nodes.Count);
            Item(dialog.Menu, "Delete").PerformClick();
            Answer("Yes", "delete");
            Assert.Same(param0, Tree(dialog).Nodes.Cast<TreeNode>().Single());
            Assert.Equal(1, ((ArgumentNumberInfo)param0.Tag).ArgNo);

            dialog.ActionItem.PerformClick();
            Assert.Equal("num param0", ParameterText);
        }

        [Fact]
        public void DownCarriesTheTextAlong()
        {
            ArgumentsDialog dialog = OpenParameters();
            Add(dialog, "Add parameter");
            Add(dialog, "Add optional parameter");
            Add(dialog, "Add optional mutually exclusive parameter");
            Select(dialog, Tree(dialog).Nodes[0]);
            Get<Pendant.MenuItem>(dialog, "miDownArrow").PerformClick();
            dialog.ActionItem.PerformClick();

            // The moved required parameter is emitted after the optional group, so the text
            // follows the new order.
            Assert.Equal("\\num param1 | num param2,num param0", ParameterText);
        }

        [Theory]
        [InlineData("1x", "not a valid parameter name")]
        [InlineData("param0", "already used")]
        [InlineData("VAR", "reserved word")]
        public void RefusedNamesKeepThePadOpen(string name, string message)
        {
            ArgumentsDialog dialog = OpenParameters();
            Add(dialog, "Add parameter");
            AddMenu(dialog, "Add parameter").PerformClick();
            // Each name is refused for a different reason: a leading digit, a duplicate of param0,
            // or the reserved word VAR. The pad stays open and the message quotes the name.
            Pendant.AlphaPad pad = Type(name);

            Assert.True(pad.Visible);
            Assert.Contains(name, BoxText(Box(message)));
            Answer("OK");
            // After OK, only the first parameter is in the tree; the refused name added nothing.
            Assert.Single(Tree(dialog).Nodes.Cast<TreeNode>());
        }

        [Fact]
        public void MutuallyExclusiveNeedsAnOptionalParameterSelected()
        {
            ArgumentsDialog dialog = OpenParameters();
            // The entry stays disabled with no parameters and after only a required one; it is
            // enabled once an optional parameter has been added.
            Assert.False(AddMenu(dialog, "Add optional mutually exclusive parameter").Enabled);
            Add(dialog, "Add parameter");
            Assert.False(AddMenu(dialog, "Add optional mutually exclusive parameter").Enabled);
            Add(dialog, "Add optional parameter");
            Assert.True(AddMenu(dialog, "Add optional mutually exclusive parameter").Enabled);
        }

        [Fact]
        public void CancelKeepsTheParametersAndReopeningShowsTheCurrentList()
        {
            ArgumentsDialog dialog = OpenParameters();
            Add(dialog, "Add parameter");
            dialog.CancelItem.PerformClick();
            // Cancel leaves the routine's text at "No Parameters", and reopening the same dialog
            // shows an empty tree, so the unconfirmed parameter is dropped.
            Assert.Equal("No Parameters", ParameterText);
            Assert.Same(dialog, OpenParameters());
            Assert.Empty(Tree(dialog).Nodes);

            Add(dialog, "Add parameter");
            dialog.ActionItem.PerformClick();
            OpenParameters();
            // After OK, reopening rebuilds the tree from the accepted list.
            Assert.Equal("param0", Tree(dialog).Nodes.Cast<TreeNode>().Single().Text);
        }

        [Fact]
        public void ReturnTypeDialogListsTheTypesOfTheScope()
        {
            Get<ComboBox>(_routineDialog, "_cbRoutineType").SelectedIndex = 1;
            Click(_routineDialog, "_btDataType");
            // The picker is taken as the last visible DataTypeDialog among the open forms.
            DataTypeDialog types = Application.OpenForms.OfType<DataTypeDialog>().Last(d => d.Visible);
            string[] names = Get<ListView>(types, "_lvDataType").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

            // The names must already be sorted case-insensitively, include the record and
            // robtarget, and leave out switch, which the first test allows as a parameter type.
            Assert.Equal(names.OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase), names);
            Assert.Contains("point2", names);
            Assert.Contains("robtarget", names);
            Assert.DoesNotContain("switch", names);
            types.CancelItem.PerformClick();
            // Cancel leaves the default return type num untouched.
            Assert.Equal("num", Get<TextBox>(_routineDialog, "_tbDataType").Text);

            Click(_routineDialog, "_btDataType");
            PickDataType("bool");
            Assert.Equal("bool", Get<TextBox>(_routineDialog, "_tbDataType").Text);
        }
    }
}
