/*
 * Exercises the manager page that lists the unit procedures: adding, deleting, duplicating,
 * viewing and pasting rows. The effects show in the child_ids of the unit procedures list, or in
 * GoToTarget and GoToTab. Paste reads the static ClipboardHelper.Text, which the test sets
 * directly.
 */
using System.Collections.ObjectModel;
using BelneLia.AspenCxs;
using BelneLia.LanroVex.MMControls;
using Xunit;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    public class ObjManViewModelTests
    {
        private static MMOperatingSteps_ObjMan_ViewModel Open(CxsCase cxsCase)
        {
            return Host.Open<MMOperatingSteps_ObjMan_ViewModel>(Host.Container(cxsCase), Host.UnitProcedures);
        }

        [Fact]
        public void Add_AppendsTheUnitProcedureOfTheAddChildDialog()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Open(cxsCase);

            // The new name is NEW1, the first NEW number not yet among the children, and it is
            // written at index 1, after CHARGE01.
            Assert.True(viewModel.cmdAdd_Command.CanExecute(null));
            viewModel.cmdAdd_Command.Execute(null);

            Assert.Equal(new[] { "CHARGE01", "NEW1" }, cxsCase.BatchGet(Host.UnitProcedures, "child_ids"));
        }

        [Fact]
        public void Delete_DeletesTheNamedRow_OrWithoutOneEverySelectedRow_AndNothingBeforeASelection()
        {
            CxsCase cxsCase = Host.Case();
            cxsCase.BatchSet(Host.UnitProcedures + ".FILL", "id", "FILL");
            cxsCase.BatchSet(Host.UnitProcedures + ".DRAIN", "id", "DRAIN");
            var viewModel = Open(cxsCase);

            viewModel.cmdDelete_Command.Execute("FILL");
            Assert.Equal(new[] { "CHARGE01", "DRAIN" }, cxsCase.BatchGet(Host.UnitProcedures, "child_ids"));
            // With no row id and no selection yet, delete does nothing.
            viewModel.cmdDelete_Command.Execute(null);
            Assert.Equal(new[] { "CHARGE01", "DRAIN" }, cxsCase.BatchGet(Host.UnitProcedures, "child_ids"));
            viewModel.SelectedRowIndexes = new ObservableCollection<int> { 0, 1 };
            viewModel.cmdDelete_Command.Execute(null);

            Assert.Empty((string[])cxsCase.BatchGet(Host.UnitProcedures, "child_ids"));
        }

        [Fact]
        public void Duplicate_IsEnabledOnlyWhileExactlyOneRecordIsSelected()
        {
            var viewModel = Open(Host.Case());
            int changes = 0;
            // Each change of AllSelectedRecordsCount below is expected to raise CanExecuteChanged,
            // which makes two in all.
            viewModel.cmdDuplicate_Command.CanExecuteChanged += (sender, e) => changes++;

            viewModel.AllSelectedRecordsCount = 1;
            Assert.True(viewModel.cmdDuplicate_Command.CanExecute(null));
            viewModel.AllSelectedRecordsCount = 2;
            Assert.False(viewModel.cmdDuplicate_Command.CanExecute(null));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void View_SendsTheHostToTheChildOnItsSimulationTab()
        {
            var viewModel = Open(Host.Case());

            // The host is sent to the bare child id on the Simulation tab, not to a full path.
            viewModel.cmdView_Command.Execute("CHARGE01");

            Assert.Equal("CHARGE01", viewModel.GoToTarget);
            Assert.Equal("Simulation", viewModel.GoToTab);
        }

        [Fact]
        public void Paste_OfFourColumnInternalsPaths_AddsNumberedCopies_AndOtherClipboardsAreRefused()
        {
            CxsCase cxsCase = Host.Case();
            string source = "Top.appModelV8.Batch.Subobjects.Column Internals.CI1";
            cxsCase.BatchSet(source + ".Input.CA_DESCRIP.CI1", "value", "Tray section");
            var viewModel = Open(cxsCase);
            // The clipboard holds four lines, each prefixed with cxs:, naming the object and three
            // of its inputs. ParseCxsPathFromAsiFormat only splits the text at line breaks, so
            // PasteVariable receives the prefixes.
            ClipboardHelper.Text = "cxs:" + source + "\ncxs:" + source + ".Input.CA_DESCRIP.CI1\ncxs:" + source + ".Input.CA_MODE.CI1\ncxs:" + source + ".Input.CA_ACTIVE1.CI1";

            for (int i = 0; i < 2; i++)
            {
                Assert.True(viewModel.CanPasteVariable());
                viewModel.PasteVariable(ClipboardHelper.ParseCxsPathFromAsiFormat(ClipboardHelper.GetAsiFormatTextFromClipboard(), null, 1000000));
            }

            Assert.Equal(new[] { "CHARGE01", "CI1CP1", "CI1CP2" }, cxsCase.BatchGet(Host.UnitProcedures, "child_ids"));
            // The copies are named from CI1 with CP and the next number. In a copy, the
            // description sits at index #0 rather than under the id CI1.
            Assert.Equal("Tray section", cxsCase.BatchGet(Host.UnitProcedures + ".CI1CP2.Input.CA_DESCRIP.#0", "value"));
            // A single unit procedure path, without the cxs: prefix, is refused.
            ClipboardHelper.Text = Host.UnitProcedure;
            Assert.False(viewModel.CanPasteVariable());
        }
    }
}
