/*
 * Builds a small in-memory case with two unit procedures and the operations of one of them, then
 * puts the case and a provider over it into a Unity container. Main opens the view model of each
 * operating-steps page on a path in that case and prints what the page read. Open gives each page
 * the container, the provider, the "main" and "id" parameters and a view, all before its single
 * UpdateData call. Rows, Value and Option unwrap the property data those pages return, and print
 * "-" where nothing is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.MMControls;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Example
{
    /// <summary>
    /// Plays the host program's part: builds a small case, opens the view model of each page as the
    /// host opens the page, and prints what the page shows.
    /// </summary>
    public static class Program
    {
        private const string UnitProcedures = "Top.appModelV8.Batch.Unit Procedures";
        private const string Operations = UnitProcedures + ".REACT02.Subobjects.Operations";
        private const string Operation = Operations + ".HEAT";

        private static void Main()
        {
            CxsCase cxsCase = new CxsCase();
            // BatchSet creates each missing node on its path, so CHARGE01 and then REACT02 come
            // into being here as children of Unit Procedures.
            cxsCase.BatchSet(UnitProcedures + ".CHARGE01.Input.DESCRIPTION", "value", "Charge the reactor");
            cxsCase.BatchSet(UnitProcedures + ".CHARGE01.Input.ACTIVE", "value", "YES");
            cxsCase.BatchSet(UnitProcedures + ".REACT02.Input.DESCRIPTION", "value", "React");
            cxsCase.BatchSet(UnitProcedures + ".REACT02.Input.ACTIVE", "value", "NO");
            cxsCase.BatchSet(UnitProcedures + ".REACT02.Input.START_OPTION", "value", "TIME");
            // The four-argument overload also stores "hr" as the unit; the start time is enabled
            // on the operations page only because START_OPTION is TIME.
            cxsCase.BatchSet(UnitProcedures + ".REACT02.Input.START_TIME", "value", "hr", 1.5);
            // REACT02's inputs and HEAT's inputs get the same FVN_VARIABLE, FVN_VARTYPE and
            // FVN_BLOCK entries under the key TEMP.
            foreach (string input in new[] { UnitProcedures + ".REACT02.Input", Operation + ".Input" })
            {
                cxsCase.BatchSet(input + ".FVN_VARIABLE.TEMP", "value", "TEMP");
                cxsCase.BatchSet(input + ".FVN_VARTYPE.TEMP", "value", "BLOCK-VAR");
                cxsCase.BatchSet(input + ".FVN_BLOCK.TEMP", "value", "R1");
            }
            cxsCase.BatchSet(Operation + ".Input.STEP_DESCRIP.HEAT", "value", "Heat up");
            cxsCase.BatchSet(Operation + ".Input.SET_VALUE.HEAT.TEMP", "value", 400);
            cxsCase.BatchSet(Operation + ".Input.STOP_OPTION.HEAT", "value", "DURATION");
            cxsCase.BatchSet(Operation + ".Input.OPER_TIME.HEAT", "value", "hr", 2);
            // HOLD is created after HEAT, so the operations folder holds HEAT and then HOLD; HOLD
            // gets only a description.
            cxsCase.BatchSet(Operations + ".HOLD.Input.STEP_DESCRIP.HOLD", "value", "Hold");

            IUnityContainer container = Container(cxsCase);
            var objMan = Open<MMOperatingSteps_ObjMan_ViewModel>(container, UnitProcedures);
            Console.WriteLine("Unit procedures ({0}):", UnitProcedures);
            // The grid properties are typed object, so each one is cast to IList before its rows
            // are read.
            foreach (MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate row in (IList)objMan.grdColumns_GridData)
            {
                Console.WriteLine("  {0}  {1}  active: {2}", row.GetId(), row.GetDescription(), Value(row.chkActive_var1));
            }

            // The steps manager, the operations object manager and the monitored-variable page are
            // all opened on the same operations folder, with no id.
            var manager = Open<MMOperatingSteps_StepsManager_ViewModel>(container, Operations);
            Console.WriteLine("Unit procedure tabs ({0}): CONFIG {1}, DEFVAR {2}, ENTDEF {3}", Operations, Value(manager.CONFIG), Value(manager.DEFVAR), Value(manager.ENTDEF));

            var operations = Open<MMOperatingSteps_Steps_ObjMan_ViewModel>(container, Operations);
            Console.WriteLine("Operations ({0}):", Operations);
            foreach (MMOperatingSteps_Steps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate row in (IList)operations.grdColumns_GridData)
            {
                Console.WriteLine("  {0}  {1}", row.GetId(), Value(row.txtDescription_var1));
            }
            // Option turns the chosen option back into its stored value, so a START_OPTION of TIME
            // prints TIME; the case sets no END_OPTION.
            Console.WriteLine("  start option: {0}, start time: {1}; end option: {2}", Option(MMOperatingSteps_Steps_ObjMan_ViewModel.MMOptionGroup1_MultiMap_Property, operations.MMOptionGroup1_MultiMap),
                Value(operations.StartTime_var), Value(operations.chkEndOption_var));
            // Rows drops rows whose variable name is unset, which removes the grid's blank row for
            // a new entry; the case above sets no START_VALUE children.
            foreach (var row in Rows<MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate>(operations.StartCriterionGridData, r => r.VarName_var))
            {
                Console.WriteLine("  start criterion: {0} = {1}", Value(row.VarName_var), Value(row.TriggerValue_var));
            }

            var define = Open<MMOperatingSteps_Steps_Define_ViewModel>(container, Operations);
            Console.WriteLine("Monitored variables ({0}):", Operations);
            foreach (MMOperatingSteps_Steps_Define_ViewModel.DefineVariablesGridData_ItemTemplate row in (IList)define.DefineVariablesGridData)
            {
                Console.WriteLine("  {0}  {1}", Value(row.VarName_var), row.VarDefn);
            }

            var steps = Open<MMOperatingSteps_Steps_ViewModel>(container, Operation, "HEAT");
            Console.WriteLine("Operation tabs ({0}): operating_id {1}", Operation, steps.ResolveParameter("operating_id"));

            var config = Open<MMOperatingSteps_Steps_Config_ViewModel>(container, Operation, "HEAT");
            Console.WriteLine("Operation config ({0}):", Operation);
            foreach (var row in Rows<MMOperatingSteps_Steps_Config_ViewModel.OperatingChangesGridData_ItemTemplate>(config.OperatingChangesGridData, r => r.VarName_var))
            {
                Console.WriteLine("  operating change: {0} = {1}  {2}", Value(row.VarName_var), Value(row.NewValue_var), row.VarDefn);
            }
            Console.WriteLine("  stop option: {0}, duration: {1}", Option(MMOperatingSteps_Steps_Config_ViewModel.MMOptionGroup1_MultiMap_Property, config.MMOptionGroup1_MultiMap), Value(config.Duration_var));
            foreach (var row in Rows<MMOperatingSteps_Steps_Config_ViewModel.StopCriterionGridData_ItemTemplate>(config.StopCriterionGridData, r => r.VarName_var))
            {
                Console.WriteLine("  stop criterion: {0} = {1}  {2}", Value(row.VarName_var), Value(row.TriggerValue_var), row.VarDefn);
            }
        }

        /// <summary>The container the host hands to each page, bound to the case.</summary>
        public static IUnityContainer Container(CxsCase cxsCase)
        {
            UnityContainer container = new UnityContainer();
            CxsProvider provider = new CxsProvider(cxsCase);
            // The case, the provider and a single event aggregator are registered as instances, so
            // every resolve returns that same object.
            container.RegisterInstance(cxsCase);
            container.RegisterInstance(provider);
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // Each resolve of MMViewModel or CxvViewModel builds a new one; both share the one
            // provider, and MMViewModel also gets the container that resolved it.
            container.RegisterFactory<MMViewModel>(c => new MMViewModel { ResolvedCxsProvider = provider, UnityContainer = c });
            container.RegisterFactory<CxvViewModel>(c => new CxvViewModel { ResolvedCxsProvider = provider });
            return container;
        }

        /// <summary>What the host does when it opens a page: container, parameters, view, first update.</summary>
        public static T Open<T>(IUnityContainer container, string main, string id = null) where T : MMTabPageViewModel, new()
        {
            // The provider comes from the container, so it is the one bound to the case.
            T viewModel = new T { UnityContainer = container, ResolvedCxsProvider = container.Resolve<CxsProvider>() };
            // The "@main" in the page's data paths stands for this path; id stays null unless the
            // caller passes one.
            viewModel.Parameters.Add(new CxvParameter { Name = "main", Value = main });
            viewModel.Parameters.Add(new CxvParameter { Name = "id", Value = id });
            viewModel.View = new object();
            // UpdateData runs last, once container, provider, parameters and view are all set, and
            // the caller reads the page only after it returns.
            viewModel.UpdateData();
            return viewModel;
        }

        /// <summary>The rows of a grid, without the proxy row for a new entry.</summary>
        private static IEnumerable<T> Rows<T>(object grid, Func<T, object> name)
        {
            // Casts the grid to IList and keeps the rows whose name property has a non-null Value;
            // a grid that is not an IList, or a name that is not CxvPropertyData, throws
            // InvalidCastException.
            return ((IList)grid).Cast<T>().Where(row => ((CxvPropertyData)name(row)).Value != null);
        }

        private static object Value(object data)
        {
            return ((CxvPropertyData)data).Value ?? "-";
        }

        /// <summary>The data value of the option chosen in an option group.</summary>
        private static object Option(CxvPropertyDeclaration declaration, object data)
        {
            // Finds the option whose Value equals the page's chosen value as a string, then
            // returns its first mapped value; for example, MMOptionGroup1_MultiMapOption_1 gives
            // TIME, and no match gives "-".
            CxvMultiMapOption option = ((CxvMultiMapProperty)declaration.Metadata).Options.FirstOrDefault(o => o.Value == (string)((CxvPropertyData)data).Value);
            return option == null ? "-" : option.Values[0].Value;
        }
    }
}
