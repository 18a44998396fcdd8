/*
 * Exercises the page that defines a unit procedure's monitored variables. The page is opened on
 * CHARGE01's operations list while it reads and writes the unit procedure's Input. The tests cover
 * the built definition text, the variable search, selection through the focus event, deletion, and
 * the static helpers VAVarTypeInit and StrConvMixCase. Static state such as VarTypes outlives each
 * test, and the assembly attribute in Host.cs makes the tests run one at a time.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using BelneLia.AspenCxs;
using Microsoft.Practices.Composite.Events;
using Unity;
using Xunit;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    public class DefineViewModelTests
    {
        private const string Input = Host.UnitProcedure + ".Input";

        [Fact]
        public void VarDefinition_JoinsThePromptsWithTheStreamType_AndIsWrittenToFvnDescript()
        {
            CxsCase cxsCase = Host.Case();
            cxsCase.BatchSet(Input + ".FVN_VARTYPE.TEMP", "value", "MASS-FLOW");
            cxsCase.BatchSet(Input + ".FVN_STREAM.TEMP", "value", "S1");
            cxsCase.BatchSet(Input + ".FVN_COMPONEN.TEMP", "value", "H2O");
            var viewModel = Host.Open<MMOperatingSteps_Steps_Define_ViewModel>(Host.Container(cxsCase), Host.Operations);
            var row = (MMOperatingSteps_Steps_Define_ViewModel.DefineVariablesGridData_ItemTemplate)((IList)viewModel.DefineVariablesGridData)[0];

            // The block R1 comes from Host.Case, and the type, stream and component follow it. The
            // same text is stored under FVN_DESCRIPT at index 0, which is TEMP's index.
            Assert.Equal("R1.MASS-FLOW.S1.H2O", row.VarDefn);
            Assert.Equal("R1.MASS-FLOW.S1.H2O", cxsCase.BatchGet(Input + ".FVN_DESCRIPT.#0", "value"));
        }

        [Fact]
        public void Find_RunsTheVariableSearchOfTheUnitProcedure_AndShowsItsNewRows()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Host.Open<MMOperatingSteps_Steps_Define_ViewModel>(Host.Container(cxsCase), Host.Operations);
            // Plays the search dialog. The path it receives is expected to contain SHOWDLG, which
            // is replaced so that PRES is written as a new variable at index 1.
            viewModel.FindVariablesDialog = path => cxsCase.BatchSet(path.Replace("SHOWDLG", "FVN_VARIABLE.#1"), "id", "PRES");

            viewModel.FindOperChangeVariablesCommand.Execute(null);

            Assert.Equal(2, ((IList)viewModel.DefineVariablesGridData).Count);
            Assert.Equal(new[] { "TEMP", "PRES" }, cxsCase.BatchGet(Input + ".FVN_VARIABLE", "child_ids"));
        }

        [Fact]
        public void FocusEvent_SelectsTheVariableOnlyOnItsOwnPage_AndNotOnceClosed()
        {
            CxsCase cxsCase = Host.Case();
            var container = Host.Container(cxsCase);
            var viewModel = Host.Open<MMOperatingSteps_Steps_Define_ViewModel>(container, Host.Operations);
            var focus = container.Resolve<IEventAggregator>().GetEvent<SetFocusedVariableEvent>();

            // The event is addressed to the unit procedures page, so it must not select anything
            // on this operations page.
            focus.Publish(new SetFocusedVariableEventArgs("TEMP", Host.UnitProcedures));
            Assert.Null(viewModel.SelectedRowIndexes);
            // Once the page is closed, even an event for its own path leaves the selection null.
            viewModel.OnViewClosed();
            focus.Publish(new SetFocusedVariableEventArgs("TEMP", Host.Operations));
            Assert.Null(viewModel.SelectedRowIndexes);
        }

        [Fact]
        public void Delete_DeletesTheNamedVariable()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Host.Open<MMOperatingSteps_Steps_Define_ViewModel>(Host.Container(cxsCase), Host.Operations);

            viewModel.cmdDelete_Command.Execute("TEMP");

            Assert.Empty((string[])cxsCase.BatchGet(Input + ".FVN_VARIABLE", "child_ids"));
        }

        [Fact]
        public void VAVarTypeInit_KeepsListedTypesInTableOrder_AndAppendsUnknownOnesInMixedCase()
        {
            MMOperatingSteps_Steps_Define_ViewModel.VarTypes = null;

            // The input lists MASS-FLOW before BLOCK-VAR, yet the result puts BLOCK-VAR first.
            // Known types therefore follow the table order, while the unknown NEW-THING goes last.
            var varTypes = MMOperatingSteps_Steps_Define_ViewModel.VAVarTypeInit(new Collection<string> { "NEW-THING", "MASS-FLOW", "BLOCK-VAR" });

            Assert.Equal(new[] { "Block-Var", "Mass-Flow", "New-Thing" }, varTypes.Select(v => v.MCase));
            Assert.Equal(new[] { "BLOCK-VAR", "MASS-FLOW", "NEW-THING" }, varTypes.Select(v => v.UCase));
        }

        [Fact]
        public void StrConvMixCase_CapitalisesEachPart_AndKeepsNumbersAndEmptyParts()
        {
            // Each hyphen-separated part is capitalised on its own, so mole-FLOW-a gives
            // Mole-Flow-A. The empty part in a--b is kept, digits are unchanged, and null gives an
            // empty string.
            Assert.Equal("Mole-Flow-A", MMOperatingSteps_Steps_Define_ViewModel.StrConvMixCase("mole-FLOW-a"));
            Assert.Equal("A--B", MMOperatingSteps_Steps_Define_ViewModel.StrConvMixCase("a--b"));
            Assert.Equal("0012", MMOperatingSteps_Steps_Define_ViewModel.StrConvMixCase("0012"));
            Assert.Equal("", MMOperatingSteps_Steps_Define_ViewModel.StrConvMixCase(null));
        }
    }
}
