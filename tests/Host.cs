using System;
using System.Windows.Threading;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.MMControls;
using Microsoft.Practices.Composite.Events;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    /// <summary>
    /// Does what the host program does for a page: the container it hands in, the parameters, the
    /// first update; and the test case: one unit procedure with one operation.
    /// </summary>
    internal static class Host
    {
        public const string UnitProcedures = "Top.appModelV8.Batch.Unit Procedures";
        public const string UnitProcedure = UnitProcedures + ".CHARGE01";
        public const string Operations = UnitProcedure + ".Subobjects.Operations";
        public const string Operation = Operations + ".HEAT";

        public static IUnityContainer Container(CxsCase cxsCase)
        {
            UnityContainer container = new UnityContainer();
            CxsProvider provider = new CxsProvider(cxsCase);
            container.RegisterInstance(cxsCase);
            container.RegisterInstance(provider);
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterFactory<MMViewModel>(c => new MMViewModel { ResolvedCxsProvider = provider, UnityContainer = c });
            return container;
        }

        public static T Open<T>(IUnityContainer container, string main, string id = null) where T : MMTabPageViewModel, new()
        {
            T viewModel = new T { UnityContainer = container, ResolvedCxsProvider = container.Resolve<CxsProvider>() };
            viewModel.Parameters.Add(new CxvParameter { Name = "main", Value = main });
            viewModel.Parameters.Add(new CxvParameter { Name = "id", Value = id });
            viewModel.View = new object();
            viewModel.UpdateData();
            return viewModel;
        }

        public static void Default(this CxsCase cxsCase, string path, object value)
        {
            cxsCase.BatchSet(path, "value", value);
            cxsCase.BatchSet(path, "user_entered", false);
        }

        /// <summary>
        /// CHARGE01: a user-entered DESCRIPTION and a default START_OPTION, a monitored variable
        /// TEMP, a start criterion on TEMP; operation HEAT with an operating change TEMP and a stop
        /// criterion PRES.
        /// </summary>
        public static CxsCase Case()
        {
            CxsCase cxsCase = new CxsCase();
            cxsCase.BatchSet(UnitProcedure + ".Input.ACTIVE", "value", "YES");
            cxsCase.BatchSet(UnitProcedure + ".Input.DESCRIPTION", "value", "Charge");
            cxsCase.Default(UnitProcedure + ".Input.START_OPTION", "VARIABLE");
            cxsCase.BatchSet(UnitProcedure + ".Input.FVN_VARIABLE.#0", "id", "TEMP");
            cxsCase.BatchSet(UnitProcedure + ".Input.FVN_VARTYPE.TEMP", "value", "BLOCK-VAR");
            cxsCase.BatchSet(UnitProcedure + ".Input.FVN_BLOCK.TEMP", "value", "R1");
            cxsCase.BatchSet(UnitProcedure + ".Input.START_VALUE.#0", "id", "TEMP");
            cxsCase.BatchSet(UnitProcedure + ".Input.START_VALUE.TEMP", "value", 350);
            cxsCase.BatchSet(UnitProcedure + ".Input.START_UOM.TEMP", "value", "K");
            cxsCase.BatchSet(Operation + ".Input.STEP_DESCRIP.HEAT", "value", "Heat up");
            cxsCase.BatchSet(Operation + ".Input.OPER_TIME.HEAT", "value", "hr", 2);
            cxsCase.Default(Operation + ".Input.STOP_OPTION.HEAT", "DURATION");
            cxsCase.BatchSet(Operation + ".Input.SET_VALUE.HEAT.#0", "id", "TEMP");
            cxsCase.BatchSet(Operation + ".Input.SET_VALUE.HEAT.TEMP", "value", 400);
            cxsCase.BatchSet(Operation + ".Input.STOP_VALUE.HEAT.#0", "id", "PRES");
            cxsCase.BatchSet(Operation + ".Input.STOP_VALUE.HEAT.PRES", "value", 5);
            return cxsCase;
        }

        /// <summary>Runs what was handed to the dispatcher, down to ContextIdle.</summary>
        public static void RunDispatcher()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
