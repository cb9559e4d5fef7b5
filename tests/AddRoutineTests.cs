using System.Linq;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using static DRAVEVIO.Robotics.Tps.Controls.Tests.Harness;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class AddRoutineTests
    {
        public AddRoutineTests()
        {
            Load("T_ROB1/MainModule.mod", MainModule, "T_ROB1/Tools.mod", Tools);
        }

        [Fact]
        public void OkWithTheDefaultsInsertsRoutine1AfterTheLastDeclaration()
        {
            TpsCtrlAddRoutine dialog = Open<TpsCtrlAddRoutine>(null);
            Assert.Equal("Routine1", dialog.RoutineName);
            dialog.ActionItem.PerformClick();
            Assert.False(dialog.Visible);
            Assert.Equal(MainModule.Replace("  ENDFUNC\n", "  ENDFUNC\n\tPROC Routine1()\n\t\t<SMT>\n\tENDPROC\n"), Text("RAPID/T_ROB1/MainModule"));
            Assert.Equal("Routine2", Open<TpsCtrlAddRoutine>(null).RoutineName);
        }
    }
}
