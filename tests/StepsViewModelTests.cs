/*
 * Checks that operating_id follows the id of the operation's unit procedure until unload, and that
 * the steps manager refreshes a watched value during its update.
 */
using System;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using Xunit;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    public class StepsViewModelTests
    {
        [Fact]
        public void OperatingId_IsPublishedOnTheFirstUpdate_AndAgainWhenTheWatchedIdChanges_UntilUnloaded()
        {
            CxsCase cxsCase = Host.Case();
            // The path names the unit procedure by index #0, so operating_id is that child's id,
            // CHARGE01.
            var viewModel = Host.Open<MMOperatingSteps_Steps_ViewModel>(Host.Container(cxsCase), Host.UnitProcedures + ".#0.Subobjects.Operations.HEAT", "HEAT");
            Assert.Equal("CHARGE01", viewModel.ResolveParameter("operating_id"));

            cxsCase.BatchSet(Host.UnitProcedures + ".#0", "id", "FILL");
            viewModel.ResolvedCxsProvider.UpdateDataCache();

            Assert.Equal("FILL", viewModel.ResolveParameter("operating_id"));
            // After Unload, renaming the unit procedure to DRAIN leaves the value at FILL.
            viewModel.Unload();
            cxsCase.BatchSet(Host.UnitProcedures + ".#0", "id", "DRAIN");
            viewModel.ResolvedCxsProvider.UpdateDataCache();
            Assert.Equal("FILL", viewModel.ResolveParameter("operating_id"));
        }

        [Fact]
        public void StepsManager_RefreshesTheDefvarDataBeforeItsUpdate()
        {
            CxsCase cxsCase = Host.Case();
            var viewModel = Host.Open<MMOperatingSteps_StepsManager_ViewModel>(Host.Container(cxsCase), Host.Operations);
            var watch = new CxvPropertyWatch();
            int changes = 0;
            watch.PropertyDependencyChanged += (sender, e) => changes++;
            // From the operations list, @parent twice leads to CHARGE01, whose DEFVAR is watched.
            viewModel.ExpandDataPathAndGet("@main.@parent.@parent.CC Nodes.DEFVAR", "value", null, watch);

            cxsCase.BatchSet(Host.UnitProcedure + ".CC Nodes.DEFVAR", "value", "1");
            // Only UpdateData is called, so the one change must come from the page's own refresh.
            viewModel.UpdateData();

            Assert.Equal(1, changes);
        }
    }
}
