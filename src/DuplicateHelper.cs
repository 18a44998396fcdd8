/*
 * Duplicates operating-step data inside a case: a single operation, or a unit procedure together
 * with its operations, is copied to a new sibling node. The one-argument methods pick a free id by
 * adding "DP1", "DP2" and so on, capped at eight characters. They create the new child through the
 * view model, copy into it with the two-argument overloads, and then refresh the display. The unit
 * procedure overload calls the operation overload once for each operation it rebuilds. The view
 * model and the case are resolved once in the constructor and shared by every method.
 */
using System;
using System.Collections.ObjectModel;
using BelneLia.AspenCxs;
using BelneLia.LanroVex.MMControls;
using Unity;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    class DuplicateHelper
    {
        /// <summary>
        /// Used only inside the constructor to resolve the view model and the case.
        /// </summary>
        readonly IUnityContainer _unityContainer;

        /// <summary>
        /// Adds child nodes, shows the add-child dialog and refreshes the display after a
        /// duplication.
        /// </summary>
        private MMViewModel _viewModel;
        /// <summary>
        /// Target of every BatchGet and BatchSet; all paths below are data paths into this case.
        /// </summary>
        private CxsCase _case;

        /// <summary>
        /// Operation inputs are stored per operation, so each one is read at
        /// Input.&lt;name&gt;.&lt;operation id&gt;.
        /// </summary>
        public static string[] OperationVars = { "STEP_DESCRIP", "STOP_OPTION", "OPER_TIME", "OPER_STPTIM", "OPER_MAXTIM" };
        /// <summary>
        /// Read at Input.&lt;name&gt;.&lt;operation id&gt;.&lt;SET_VALUE child id&gt;, once for
        /// each child of SET_VALUE.
        /// </summary>
        public static string[] OperatingChangesVars = { "SET_VALUE", "SET_UOM", "RAMP_TIME" };
        /// <summary>
        /// Same layout as OperatingChangesVars, but for the children of STOP_VALUE.
        /// </summary>
        public static string[] StopCriterionVars = { "STOP_VALUE", "STOP_UOM", "STOP_FROM" };
        /// <summary>
        /// Unit procedure inputs sit directly at Input.&lt;name&gt; and have no sub-id.
        /// </summary>
        public static string[] UnitProcedureVars = { "ACTIVE", "DESCRIPTION", "START_OPTION", "START_TIME" };
        /// <summary>
        /// Copied for each FVN_VARIABLE child, with no user-entered check and no unit of measure.
        /// </summary>
        public static string[] FvnVariables = { "FVN_VARTYPE", "FVN_BLOCK", "FVN_STREAM", "FVN_SUBS", "FVN_COMPONEN", "FVN_PARAMNO", "FVN_ATTRIB", "FVN_VARIABLE", "FVN_SENTENCE", "FVN_ID1", "FVN_ID2", "FVN_ID3", "FVN_ELEM", "FVN_PROPSET", "FVN_PHYS_QTY", "FVN_INIT_VAL", "FVN_UOM" };
        /// <summary>
        /// Same layout as FvnVariables, but copied only when user-entered and together with the
        /// unit of measure.
        /// </summary>
        public static string[] StartCriterionVars = { "START_VALUE", "START_UOM", "START_FROM" };

        public DuplicateHelper(IUnityContainer container)
        {
            // A null container is rejected before anything is resolved.
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _unityContainer = container;

            _viewModel = container.Resolve<MMViewModel>();
            _case = container.Resolve<CxsCase>();
        }

        public void DuplicateOperation(string srcPath)
        {
            // srcPath must contain a dot. For "P.Operations.HEAT", operationId is "HEAT" and
            // stepDataPath is "P.Operations"; without a dot, Substring(0, -1) throws.
            int index = srcPath.LastIndexOf(".");
            string operationId = srcPath.Substring(index + 1);
            string stepDataPath = srcPath.Substring(0, srcPath.LastIndexOf("."));
            Collection<string> children = _case.BatchGet(stepDataPath, CxsVariable.ChildIdsAttribute).ValueToStringCollection();
            string newId = null;
            int i = 0;
            // Tries DP1, DP2 and so on until the name is not among the siblings. If "HEATDP1"
            // already exists, newId becomes "HEATDP2".
            do
            {
                newId = CreateNewVariableName(operationId, string.Format("DP{0}", ++i));
            } while (children.Contains(newId));

            // Appends at index children.Count so existing siblings keep their positions. The new
            // node is then named through its "#index" path, and only after that can it be reached
            // as stepDataPath.newId.
            _viewModel.AddChild(stepDataPath, children.Count);
            _viewModel.ExpandDataPathAndSet(string.Format("{0}.#{1}", stepDataPath, children.Count), CxsVariable.IdAttribute, newId);

            string destinationPath = string.Format("{0}.{1}", stepDataPath, newId);
            DuplicateOperation(srcPath, destinationPath);

            // The display is refreshed only after every value has been copied.
            _viewModel.UpdateDisplay(null);
            _viewModel.UpdateAll();
        }

        public void DuplicateUnitProcedure(string srcPath)
        {
            int index = srcPath.LastIndexOf(".");
            string unitProcedureId = srcPath.Substring(index + 1);
            string unitProceduresPath = srcPath.Substring(0, srcPath.LastIndexOf("."));
            Collection<string> children = _case.BatchGet(unitProceduresPath, CxsVariable.ChildIdsAttribute).ValueToStringCollection();
            string newId = null;
            int i = 0;
            do
            {
                newId = CreateNewVariableName(unitProcedureId, string.Format("DP{0}", ++i));
            } while (children.Contains(newId));

            string id;
            // The node created here comes back in id, and the next line renames it to the
            // generated newId.
            _viewModel.ShowAddChildDialog(unitProceduresPath, out id, true);

            _case.BatchSet(string.Format("{0}.{1}", unitProceduresPath, id), CxsVariable.IdAttribute, newId);

            string destinationPath = string.Format("{0}.{1}", unitProceduresPath, newId);
            DuplicateUnitProcedure(srcPath, destinationPath);

            _viewModel.UpdateDisplay(null);
            _viewModel.UpdateAll();
        }

        public void DuplicateUnitProcedure(string srcPath, string destPath)
        {

            // END_OPTION
            string dp = string.Format("{0}.Input.{1}", srcPath, "END_OPTION");
            object value = _case.BatchGet(dp, CxsVariable.ValueAttribute);
            bool? isUserEntered = _case.BatchGet(dp, CxsVariable.UserEnteredAttribute).ValueToBoolean();
            // Only a user-entered END_OPTION is copied, and it is written without a unit of
            // measure.
            if (isUserEntered == true)
            {
                string destinationPath = string.Format("{0}.Input.{1}", destPath, "END_OPTION");
                _case.BatchSet(destinationPath, CxsVariable.ValueAttribute, null, value);
            }

            // FVN_VARIABLE
            dp = string.Format("{0}.Input.{1}", srcPath, "FVN_VARIABLE");
            string[] varArray = _case.BatchGet(dp, CxsVariable.ChildIdsAttribute).ValueToStringArray();
            if (varArray != null)
            {
                // Each source child id is written at the same "#i" position in the destination, so
                // the list keeps both its order and its ids.
                for (int i = 0; i < varArray.Length; i++)
                {
                    string varId = varArray[i];
                    string destinationPath = string.Format("{0}.Input.{1}.#{2}", destPath, "FVN_VARIABLE", i);
                    _case.BatchSet(destinationPath, CxsVariable.IdAttribute, varId);
                    foreach (string element in FvnVariables)
                    {
                        value = _case.BatchGet(string.Format("{0}.Input.{1}.{2}", srcPath, element, varId), CxsVariable.ValueAttribute);
                        destinationPath = string.Format("{0}.Input.{1}.{2}", destPath, element, varId);
                        _case.BatchSet(destinationPath, CxsVariable.ValueAttribute, value);
                    }
                }
            }

            foreach (string element in UnitProcedureVars)
            {
                dp = string.Format("{0}.Input.{1}", srcPath, element);
                value = _case.BatchGet(dp, CxsVariable.ValueAttribute);
                string uom = _case.BatchGet(dp, CxsVariable.UomAttribute).ValueToString();
                isUserEntered = _case.BatchGet(dp, CxsVariable.UserEnteredAttribute).ValueToBoolean();
                // Unlike END_OPTION, these values are written together with their unit of measure.
                if (isUserEntered == true)
                {
                    string destinationPath = string.Format("{0}.Input.{1}", destPath, element);
                    _case.BatchSet(destinationPath, CxsVariable.ValueAttribute, uom, value);
                }
            }

            // START_VALUE
            dp = string.Format("{0}.Input.{1}", srcPath, "START_VALUE");
            varArray = _case.BatchGet(dp, CxsVariable.ChildIdsAttribute).ValueToStringArray();
            if (varArray != null)
            {
                for (int i = 0; i < varArray.Length; i++)
                {
                    string varId = varArray[i];
                    string destinationPath = string.Format("{0}.Input.{1}.#{2}", destPath, "START_VALUE", i);
                    _case.BatchSet(destinationPath, CxsVariable.IdAttribute, varId);
                    foreach (string element in StartCriterionVars)
                    {
                        value = _case.BatchGet(string.Format("{0}.Input.{1}.{2}", srcPath, element, varId), CxsVariable.ValueAttribute);
                        string uom = _case.BatchGet(string.Format("{0}.Input.{1}.{2}", srcPath, element, varId), CxsVariable.UomAttribute).ValueToString();
                        isUserEntered = _case.BatchGet(string.Format("{0}.Input.{1}.{2}", srcPath, element, varId), CxsVariable.UserEnteredAttribute).ValueToBoolean();
                        // Each start criterion field is checked on its own, so some fields of a
                        // child may be copied and others not.
                        if (isUserEntered == true)
                        {
                            destinationPath = string.Format("{0}.Input.{1}.{2}", destPath, element, varId);
                            _case.BatchSet(destinationPath, CxsVariable.ValueAttribute, uom, value);
                        }
                    }
                }
            }

            // Operations
            string oldOperationsPath = string.Format("{0}.Subobjects.Operations", srcPath);
            string newOperationsPath = string.Format("{0}.Subobjects.Operations", destPath);
            string[] operationArray = _case.BatchGet(oldOperationsPath, CxsVariable.ChildIdsAttribute).ValueToStringArray();
            if (operationArray != null)
            {
                // Each operation keeps its source id, because it now sits under a different
                // parent. The node is added and named before DuplicateOperation runs, since that
                // method reads the destination's Id.
                for (int i = 0; i < operationArray.Length; i++)
                {
                    string varId = operationArray[i];
                    _viewModel.AddChild(newOperationsPath, i);
                    _case.BatchSet(string.Format("{0}.#{1}", newOperationsPath, i), CxsVariable.IdAttribute, varId);
                    DuplicateOperation(string.Format("{0}.{1}", oldOperationsPath, varId), string.Format("{0}.{1}", newOperationsPath, varId));
                }
            }
        }

        public void DuplicateOperation(string srcPath, string destPath)
        {
            // Inputs are keyed by operation id, so reads use srcId and writes use destId. For
            // example, Input.STEP_DESCRIP.HEAT is copied to Input.STEP_DESCRIP.HEATDP1.
            string srcId = _case.BatchGet(srcPath, CxsVariable.IdAttribute).ValueToString();
            string destId = _case.BatchGet(destPath, CxsVariable.IdAttribute).ValueToString();

            // Operation inputs
            foreach (string element in OperationVars)
            {
                string dp = string.Format("{0}.Input.{1}.{2}", srcPath, element, srcId);
                var value = _case.BatchGet(dp, CxsVariable.ValueAttribute);
                string uom = _case.BatchGet(dp, CxsVariable.UomAttribute).ValueToString();
                bool? isUserEntered = _case.BatchGet(dp, CxsVariable.UserEnteredAttribute).ValueToBoolean();
                if (isUserEntered == true)
                {
                    string destinationPath = string.Format("{0}.Input.{1}.{2}", destPath, element, destId);
                    _case.BatchSet(destinationPath, CxsVariable.ValueAttribute, uom, value);
                }
            }

            string dataPath = string.Format("{0}.Input.{1}.{2}", srcPath, "SET_VALUE", srcId);
            string[] varArray = _case.BatchGet(dataPath, CxsVariable.ChildIdsAttribute).ValueToStringArray();
            if (varArray != null)
            {
                for (int i = 0; i < varArray.Length; i++)
                {
                    string varId = varArray[i];
                    // Children of SET_VALUE are named by position under the destination id before
                    // their fields are copied.
                    string destinationPath = string.Format("{0}.Input.{1}.{2}.#{3}", destPath, "SET_VALUE", destId, i);
                    _case.BatchSet(destinationPath, CxsVariable.IdAttribute, varId);
                    foreach (string element in OperatingChangesVars)
                    {
                        var value = _case.BatchGet(string.Format("{0}.Input.{1}.{2}.{3}", srcPath, element, srcId, varId), CxsVariable.ValueAttribute);
                        string uom = _case.BatchGet(string.Format("{0}.Input.{1}.{2}.{3}", srcPath, element, srcId, varId), CxsVariable.UomAttribute).ValueToString();
                        bool? isUserEntered = _case.BatchGet(string.Format("{0}.Input.{1}.{2}.{3}", srcPath, element, srcId, varId), CxsVariable.UserEnteredAttribute).ValueToBoolean();
                        if (isUserEntered == true)
                        {
                            destinationPath = string.Format("{0}.Input.{1}.{2}.{3}", destPath, element, destId, varId);
                            _case.BatchSet(destinationPath, CxsVariable.ValueAttribute, uom, value);
                        }
                    }
                }
            }

            dataPath = string.Format("{0}.Input.{1}.{2}", srcPath, "STOP_VALUE", srcId);
            varArray = _case.BatchGet(dataPath, CxsVariable.ChildIdsAttribute).ValueToStringArray();
            if (varArray != null)
            {
                for (int i = 0; i < varArray.Length; i++)
                {
                    string varId = varArray[i];
                    // Children of STOP_VALUE are rebuilt in the same way as SET_VALUE, using
                    // StopCriterionVars.
                    string destinationPath = string.Format("{0}.Input.{1}.{2}.#{3}", destPath, "STOP_VALUE", destId, i);
                    _case.BatchSet(destinationPath, CxsVariable.IdAttribute, varId);
                    foreach (string element in StopCriterionVars)
                    {
                        var value = _case.BatchGet(string.Format("{0}.Input.{1}.{2}.{3}", srcPath, element, srcId, varId), CxsVariable.ValueAttribute);
                        string uom = _case.BatchGet(string.Format("{0}.Input.{1}.{2}.{3}", srcPath, element, srcId, varId), CxsVariable.UomAttribute).ValueToString();
                        bool? isUserEntered = _case.BatchGet(string.Format("{0}.Input.{1}.{2}.{3}", srcPath, element, srcId, varId), CxsVariable.UserEnteredAttribute).ValueToBoolean();
                        if (isUserEntered == true)
                        {
                            destinationPath = string.Format("{0}.Input.{1}.{2}.{3}", destPath, element, destId, varId);
                            _case.BatchSet(destinationPath, CxsVariable.ValueAttribute, uom, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the result at eight characters or fewer. "HEAT" with "DP1" gives "HEATDP1", while
        /// "OPERATION1" with "DP1" is cut to "OPERA" plus "DP1", giving "OPERADP1".
        /// </summary>
        private string CreateNewVariableName(string name, string suffix)
        {
            if (name.Length < (8 - suffix.Length))
            {
                return name + suffix;
            }

            return name.Substring(0, 8 - suffix.Length) + suffix;
        }
    }
}
