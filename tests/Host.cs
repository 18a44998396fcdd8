using System;
using System.Windows.Threading;
using BelneLia.AspenCxs;
using BelneLia.LanroVex.MMControls;
using BelneLia.LanroVex.MMForms.OperatingSteps.Example;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Tests
{
    /// <summary>
    /// Opens a page as the host program does, through the example that plays its part; and the
    /// test case: one unit procedure with one operation.
    /// </summary>
    internal static class Host
    {
        public const string UnitProcedures = "Top.appModelV8.Batch.Unit Procedures";
        public const string UnitProcedure = UnitProcedures + ".CHARGE01";
        public const string Operations = UnitProcedure + ".Subobjects.Operations";
        public const string Operation = Operations + ".HEAT";

        public static IUnityContainer Container(CxsCase cxsCase)
        {
            return Program.Container(cxsCase);
        }

        public static T Open<T>(IUnityContainer container, string main, string id = null) where T : MMTabPageViewModel, new()
        {
            return Program.Open<T>(container, main, id);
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
