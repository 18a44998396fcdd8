/*
 * Checks that DuplicateHelper copies a unit procedure or an operation within the case from
 * Host.Case. A copy is named from the source id plus DP and the next free number. It carries over
 * user-entered inputs, variable rows and operations, but not values left at their default.
 */
using BelneLia.AspenCxs;
using Xunit;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    public class DuplicateHelperTests
    {
        [Fact]
        public void DuplicateUnitProcedure_CopiesUserEnteredInputsRowsAndOperations()
        {
            CxsCase cxsCase = Host.Case();

            // CHARGE01 becomes CHARGDP1, keeping five letters of the id before DP1, while HEAT
            // keeps all four letters in HEATDP1.
            new DuplicateHelper(Host.Container(cxsCase)).DuplicateUnitProcedure(Host.UnitProcedure);

            string copy = Host.UnitProcedures + ".CHARGDP1";
            Assert.Equal(new[] { "CHARGE01", "CHARGDP1" }, cxsCase.BatchGet(Host.UnitProcedures, "child_ids"));
            Assert.Equal("Charge", cxsCase.BatchGet(copy + ".Input.DESCRIPTION", "value"));
            // Host.Default wrote START_OPTION with user_entered false, so the copy leaves it
            // unset.
            Assert.Null(cxsCase.BatchGet(copy + ".Input.START_OPTION", "value"));
            Assert.Equal(new[] { "TEMP" }, cxsCase.BatchGet(copy + ".Input.FVN_VARIABLE", "child_ids"));
            Assert.Equal("R1", cxsCase.BatchGet(copy + ".Input.FVN_BLOCK.TEMP", "value"));
            Assert.Equal(350, cxsCase.BatchGet(copy + ".Input.START_VALUE.TEMP", "value"));
            Assert.Equal("K", cxsCase.BatchGet(copy + ".Input.START_UOM.TEMP", "value"));
            string operation = copy + ".Subobjects.Operations.HEAT";
            Assert.Equal("Heat up", cxsCase.BatchGet(operation + ".Input.STEP_DESCRIP.HEAT", "value"));
            Assert.Equal(400, cxsCase.BatchGet(operation + ".Input.SET_VALUE.HEAT.TEMP", "value"));
            Assert.Equal(new[] { "PRES" }, cxsCase.BatchGet(operation + ".Input.STOP_VALUE.HEAT", "child_ids"));
        }

        [Fact]
        public void DuplicatingAgain_TakesTheNextFreeSuffix()
        {
            CxsCase cxsCase = Host.Case();
            DuplicateHelper duplicateHelper = new DuplicateHelper(Host.Container(cxsCase));

            duplicateHelper.DuplicateUnitProcedure(Host.UnitProcedure);
            duplicateHelper.DuplicateUnitProcedure(Host.UnitProcedure);
            duplicateHelper.DuplicateOperation(Host.Operation);
            duplicateHelper.DuplicateOperation(Host.Operation);

            // Each second call finds DP1 taken and uses DP2. The unit procedure copies leave
            // CHARGE01's own operations list alone.
            Assert.Equal(new[] { "CHARGE01", "CHARGDP1", "CHARGDP2" }, cxsCase.BatchGet(Host.UnitProcedures, "child_ids"));
            Assert.Equal(new[] { "HEAT", "HEATDP1", "HEATDP2" }, cxsCase.BatchGet(Host.Operations, "child_ids"));
        }
    }
}
