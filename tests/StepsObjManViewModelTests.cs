/*
 * Exercises the manager page of CHARGE01's operations: duplicating the selected operation, moving
 * it up and down, and searching for start criterion variables. The commands act on
 * SelectedRowIndexes. The results are read back from the operations list and from the copied
 * inputs.
 */
using System.Collections.ObjectModel;
using BelneLia.AspenCxs;
using Xunit;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    public class StepsObjManViewModelTests
    {
        [Fact]
        public void Duplicate_CopiesTheSelectedOperation_OnlyWhileOneIsSelected()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Host.Open<MMOperatingSteps_Steps_ObjMan_ViewModel>(Host.Container(cxsCase), Host.Operations);
            Assert.False(viewModel.cmdDuplicate_Command.CanExecute(null));

            viewModel.SelectedRowIndexes = new ObservableCollection<int> { 0 };
            Assert.True(viewModel.cmdDuplicate_Command.CanExecute(null));
            viewModel.cmdDuplicate_Command.Execute(null);

            // The copy keys its inputs by its own id HEATDP1 instead of HEAT. The unit of
            // OPER_TIME is copied, but the default STOP_OPTION is not.
            string copy = Host.Operations + ".HEATDP1";
            Assert.Equal(new[] { "HEAT", "HEATDP1" }, cxsCase.BatchGet(Host.Operations, "child_ids"));
            Assert.Equal("Heat up", cxsCase.BatchGet(copy + ".Input.STEP_DESCRIP.HEATDP1", "value"));
            Assert.Equal("hr", cxsCase.BatchGet(copy + ".Input.OPER_TIME.HEATDP1", "uom"));
            Assert.Null(cxsCase.BatchGet(copy + ".Input.STOP_OPTION.HEATDP1", "value"));
            Assert.Equal(400, cxsCase.BatchGet(copy + ".Input.SET_VALUE.HEATDP1.TEMP", "value"));
            Assert.Equal(5, cxsCase.BatchGet(copy + ".Input.STOP_VALUE.HEATDP1.PRES", "value"));
        }

        [Fact]
        public void MoveDownAndUp_MoveTheSelectedOperation_NotPastEitherEnd()
        {
            CxsCase cxsCase = Host.Case();
            // A second operation, COOL at index 1, lets HEAT move one place each way.
            cxsCase.BatchSet(Host.Operations + ".#1", "id", "COOL");
            var viewModel = Host.Open<MMOperatingSteps_Steps_ObjMan_ViewModel>(Host.Container(cxsCase), Host.Operations);
            viewModel.SelectedRowIndexes = new ObservableCollection<int> { 0 };

            // HEAT moves to the end and the selection follows it to row 1. A second move down from
            // the last row changes nothing.
            viewModel.cmdMoveDown_Command.Execute(null);
            Assert.Equal(new[] { "COOL", "HEAT" }, cxsCase.BatchGet(Host.Operations, "child_ids"));
            Assert.Equal(new[] { 1 }, viewModel.SelectedRowIndexes);
            viewModel.cmdMoveDown_Command.Execute(null);
            Assert.Equal(new[] { "COOL", "HEAT" }, cxsCase.BatchGet(Host.Operations, "child_ids"));

            // The first move up returns HEAT to row 0, and the second, at the top, does nothing.
            viewModel.cmdMoveUp_Command.Execute(null);
            viewModel.cmdMoveUp_Command.Execute(null);
            Assert.Equal(new[] { "HEAT", "COOL" }, cxsCase.BatchGet(Host.Operations, "child_ids"));
            Assert.Equal(new[] { 0 }, viewModel.SelectedRowIndexes);
        }

        [Fact]
        public void FindStartCriterionVariables_AddsOnlyNewlyListedVariablesAsRows()
        {
            CxsCase cxsCase = Host.Case();
            // The start criterion belongs to the unit procedure, two levels above the operations
            // list the page is opened on. The search below adds only PRES beyond TEMP.
            string startValue = Host.UnitProcedure + ".Input.START_VALUE";
            cxsCase.BatchSet(startValue, "child_ids_options", new[] { "TEMP" });
            var viewModel = Host.Open<MMOperatingSteps_Steps_ObjMan_ViewModel>(Host.Container(cxsCase), Host.Operations);
            viewModel.FindVariablesDialog = path => cxsCase.BatchSet(startValue, "child_ids_options", new[] { "TEMP", "PRES" });

            viewModel.FindStartCriterionVariablesCommand.Execute(null);

            Assert.Equal(new[] { "TEMP", "PRES" }, cxsCase.BatchGet(startValue, "child_ids"));
        }
    }
}
