/*
 * Drives the configuration page of operation HEAT against the case from Host.Case, where
 * SET_VALUE.HEAT holds the operating change TEMP and STOP_VALUE.HEAT holds the stop criterion
 * PRES. Each test builds a fresh case and container, opens the page, acts through its commands,
 * rows or data cache, and then reads the case back with BatchGet. ListOnFind plays the variable
 * search dialog by rewriting the options list. Steps that the page hands to the WPF dispatcher
 * only take effect after Host.RunDispatcher.
 */
using System.Collections;
using System.Collections.Generic;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.Localization;
using Xunit;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    public class ConfigViewModelTests
    {
        private const string SetValue = Host.Operation + ".Input.SET_VALUE.HEAT";
        private const string StopValue = Host.Operation + ".Input.STOP_VALUE.HEAT";

        private static MMOperatingSteps_Steps_Config_ViewModel Open(CxsCase cxsCase)
        {
            cxsCase.BatchSet(SetValue, "child_ids_options", new[] { "TEMP", "PRES" });
            return Host.Open<MMOperatingSteps_Steps_Config_ViewModel>(Host.Container(cxsCase), Host.Operation, "HEAT");
        }

        /// <summary>
        /// Plays the user's search. MMViewModel.FindVariables passes the dialog path to this
        /// handler, which ignores it and overwrites SET_VALUE's child_ids_options with the given
        /// names. The same list is written for both the operating-change search and the
        /// stop-criterion search.
        /// </summary>
        private static void ListOnFind(MMOperatingSteps_Steps_Config_ViewModel viewModel, CxsCase cxsCase, params string[] options)
        {
            viewModel.FindVariablesDialog = path => cxsCase.BatchSet(SetValue, "child_ids_options", options);
        }

        [Fact]
        public void FindVariables_AddsOnlyNamesNewToTheListAsOperatingChangeAndStopCriterionRows()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Open(cxsCase);

            // Open seeded the list with TEMP and PRES, so the first search finds only FLOW new and
            // appends it after TEMP. The second search adds only LEVEL to the list, so LEVEL alone
            // joins PRES among the stop criteria.
            ListOnFind(viewModel, cxsCase, "TEMP", "PRES", "FLOW");
            viewModel.FindOperChangeVariablesCommand.Execute(null);
            ListOnFind(viewModel, cxsCase, "TEMP", "PRES", "FLOW", "LEVEL");
            viewModel.FindStopCriterionVariablesCommand.Execute(null);

            Assert.Equal(new[] { "TEMP", "FLOW" }, cxsCase.BatchGet(SetValue, "child_ids"));
            Assert.Equal(new[] { "PRES", "LEVEL" }, cxsCase.BatchGet(StopValue, "child_ids"));
            Assert.Equal(new[] { "TEMP", "PRES", "FLOW", "LEVEL", ApwnResources.MMOperatingSteps_Steps_Config_CreateNew }, viewModel.VariableNameList);
        }

        [Fact]
        public void DeleteCommands_DeleteTheNamedRowOfEachGrid()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Open(cxsCase);

            // cmdDelete acts on the operating changes and cmdDeleteVary on the stop criteria. Each
            // takes a row id, and each grid held exactly one row.
            viewModel.cmdDelete_Command.Execute("TEMP");
            viewModel.cmdDeleteVary_Command.Execute("PRES");

            Assert.Empty((string[])cxsCase.BatchGet(SetValue, "child_ids"));
            Assert.Empty((string[])cxsCase.BatchGet(StopValue, "child_ids"));
        }

        [Fact]
        public void ChoosingCreateNewInARow_RunsTheSearch_AndIsNotWrittenAsAnId()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Open(cxsCase);
            ListOnFind(viewModel, cxsCase, "TEMP", "PRES", "FLOW", "LEVEL");
            var proxyRow = (MMOperatingSteps_Steps_Config_ViewModel.OperatingChangesGridData_ItemTemplate)((IList)viewModel.OperatingChangesGridData)[1];

            ((CxvPropertyData)proxyRow.VarName_var).Value = ApwnResources.MMOperatingSteps_Steps_Config_CreateNew;
            // Row 1 lies past TEMP, the only operating change. Choosing create-new there writes
            // nothing at once, and the list still holds only TEMP until the dispatcher runs.
            Assert.Equal(new[] { "TEMP" }, cxsCase.BatchGet(SetValue, "child_ids"));
            Host.RunDispatcher();

            // The deferred search lists FLOW and LEVEL beyond the seeded TEMP and PRES, so both
            // are appended.
            Assert.Equal(new[] { "TEMP", "FLOW", "LEVEL" }, cxsCase.BatchGet(SetValue, "child_ids"));
        }

        [Fact]
        public void VarDefinition_PutsTheStreamTypeAfterTheFirstPart_AndExplainsControlMode()
        {
            CxsCase cxsCase = Host.Case();
            cxsCase.BatchSet(Host.Operation + ".Input.FVN_VARTYPE.TEMP", "value", "MASS-FLOW");
            cxsCase.BatchSet(Host.Operation + ".Input.FVN_BLOCK.TEMP", "value", "B1");
            cxsCase.BatchSet(Host.Operation + ".Input.FVN_VARIABLE.TEMP", "value", "CONTROL-MODE");
            var viewModel = Open(cxsCase);
            var row = (MMOperatingSteps_Steps_Config_ViewModel.OperatingChangesGridData_ItemTemplate)((IList)viewModel.OperatingChangesGridData)[0];

            // Block B1 comes first, then the type MASS-FLOW, then the variable, and a CONTROL-MODE
            // variable gets the meaning of its values appended.
            Assert.Equal("B1.MASS-FLOW.CONTROL-MODE (0 - Automatic, 1 - Manual)", row.VarDefn);
        }

        [Fact]
        public void VarDefinition_OfRowsWhoseTypeIsSetLater_IsRaisedAgain()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Open(cxsCase);
            var changeRow = (MMOperatingSteps_Steps_Config_ViewModel.OperatingChangesGridData_ItemTemplate)((IList)viewModel.OperatingChangesGridData)[0];
            var stopRow = (MMOperatingSteps_Steps_Config_ViewModel.StopCriterionGridData_ItemTemplate)((IList)viewModel.StopCriterionGridData)[0];
            var raised = new List<string>();
            Assert.Equal("", changeRow.VarDefn);
            Assert.Equal("", stopRow.VarDefn);
            changeRow.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            stopRow.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            cxsCase.BatchSet(Host.Operation + ".Input.FVN_VARTYPE.TEMP", "value", "MASS-FLOW");
            cxsCase.BatchSet(Host.Operation + ".Input.FVN_VARTYPE.PRES", "value", "MASS-FLOW");
            // After both types are set, one refresh should raise VarDefinition twice across the
            // two rows. An extra or a missed notification changes the count.
            viewModel.ResolvedCxsProvider.UpdateDataCache();

            Assert.Equal(2, raised.FindAll(name => name == "VarDefinition").Count);
        }

        [Fact]
        public void PropertyChangeOfARow_RemovesATrailingUnnamedRow()
        {
            CxsCase cxsCase = Host.Case();
            cxsCase.BatchSet(Host.Operation + ".Input.FVN_VARTYPE.TEMP", "value", "MASS-FLOW");
            var viewModel = Open(cxsCase);
            var row = (MMOperatingSteps_Steps_Config_ViewModel.OperatingChangesGridData_ItemTemplate)((IList)viewModel.OperatingChangesGridData)[0];
            Assert.Equal("", row.VarDefn);
            // Inserts a child with no id at index 1. Setting TEMP's block below changes a property
            // of its row, and the refresh is expected to drop that unnamed row again.
            viewModel.AddChild(SetValue, 1);

            cxsCase.BatchSet(Host.Operation + ".Input.FVN_BLOCK.TEMP", "value", "B1");
            viewModel.ResolvedCxsProvider.UpdateDataCache();

            Assert.Equal(new[] { "TEMP" }, cxsCase.BatchGet(SetValue, "child_ids"));
        }

        [Fact]
        public void Edit_SendsTheHostToTheDefineTab_WhoseViewModelThenSelectsTheVariable()
        {
            CxsCase cxsCase = Host.Case();
            // Gives the unit procedure a second variable, PRES at index 1 next to TEMP at 0, so
            // selecting PRES means row 1.
            cxsCase.BatchSet(Host.UnitProcedure + ".Input.FVN_VARIABLE.#1", "id", "PRES");
            var viewModel = Open(cxsCase);
            var define = Host.Open<MMOperatingSteps_Steps_Define_ViewModel>(viewModel.UnityContainer, Host.Operations);

            // The target is the operation's path cut back to its Operations list, without the
            // Top.appModelV8 prefix and without the Subobjects part.
            viewModel.cmdEdit_Command.Execute("PRES");
            Assert.Equal("Batch.Unit Procedures.CHARGE01.Operations", viewModel.GoToTarget);
            Assert.Equal(ApwnResources.MMOperatingSteps_StepsManager_Header1, viewModel.GoToTab);
            // The define page, opened in the same container, only selects the row once the
            // dispatcher has run.
            Host.RunDispatcher();

            Assert.Equal(new[] { 1 }, define.SelectedRowIndexes);
        }

        [Fact]
        public void Edit_OfAnOperationInsideABlock_GoesToThePathFromBlocksOn()
        {
            // Inside a block the target starts at Blocks, and the Data and Subobjects parts and
            // the id HEAT are dropped. An empty case is enough because only the path is checked.
            const string operation = "Top.appModelV8.Data.Blocks.B1.Data.Unit Procedures.CHARGE01.Subobjects.Operations.HEAT";
            var viewModel = Host.Open<MMOperatingSteps_Steps_Config_ViewModel>(Host.Container(new CxsCase()), operation, "HEAT");

            viewModel.cmdEdit_Command.Execute("PRES");

            Assert.Equal("Blocks.B1.Unit Procedures.CHARGE01.Operations", viewModel.GoToTarget);
        }
    }
}
