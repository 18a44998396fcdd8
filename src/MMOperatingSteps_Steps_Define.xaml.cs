/*
 * Provides the tab page and view model for the grid of variables that change at an operating step.
 * Each grid row is one child of FVN_VARIABLE. On its first update the view model fills shared
 * static lists of prompts, variable types and stream types, and only then lets the base update
 * bind the grid. Each row reads parallel input arrays at its index "y". From them it builds a
 * dotted definition text, writes that text to FVN_DESCRIPT, and uses a property watch to raise
 * VarDefinition again when those inputs change. A focus event selects the row of a named variable,
 * and two commands find variables through the SHOWDLG path or delete a row's child by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.AspenCxs.CxsViewModel.ViewData;
using BelneLia.LanroVex.MMControls;
using BelneLia.LanroVex.MMControls.ViewModelExtensions;
using BelneLia.LanroVex.Localization.Properties;
using System.Collections.ObjectModel;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    /// <summary>
    /// <para>Interaction logic for MMOperatingSteps_Steps_Define.xaml</para>
    /// </summary>
    [ProgId("OperatingSteps.MMOperatingSteps_Steps_Define")]
    public partial class MMOperatingSteps_Steps_Define : MMTabPagePastable
    {
        #region Constructor
        public MMOperatingSteps_Steps_Define()
            : base()
        {
            this.InitializeComponent();
            // Set after InitializeComponent, so the page names its view model type only once its
            // XAML content exists.
            this.ViewModelType = typeof(MMOperatingSteps_Steps_Define_ViewModel);
        }
        #endregion
    }

    /// <summary>
    /// Lists the variables that change at one step. Each grid row is one child of FVN_VARIABLE.
    /// VarTypes, Prompts and streamVarTypes are static, so every open page shares them. The first
    /// page to initialise fills them.
    /// </summary>
    public class MMOperatingSteps_Steps_Define_ViewModel : MMTabPageViewModel
    {
        #region Private Variables
        /// <summary>
        /// Both command fields stay null until their property is first read, and are then reused
        /// for the page's lifetime.
        /// </summary>
        private ICommand _findOperChangeVariablesCommand = null;
        private ICommand _cmdDelete_Command = null;
        /// <summary>
        /// After the first initialisation this holds one of two lists. Without an option list it is
        /// the full built-in table of 59 entries. With one, it holds the matching table entries in
        /// table order, followed by generated entries for unmatched options.
        /// </summary>
        internal static List<VarType> VarTypes;
        /// <summary>
        /// Twelve prompts, in the order VarDefn joins their values into a row's definition.
        /// </summary>
        internal static List<PromptType> Prompts;
        /// <summary>
        /// Null until the focus event or the view's binding assigns a collection.
        /// </summary>
        private ObservableCollection<int> _selectedRowIndexes;
        /// <summary>
        /// Upper-case type codes. When a row's type is one of these, VarDefn inserts the type text
        /// right after the first non-empty prompt value.
        /// </summary>
        internal static List<string> streamVarTypes;
        #endregion

        #region Update Data Methods
        protected override void OnUpdateData()
        {
            // The shared lists are only built on the first update, before the base update binds
            // the grid. VarDefn reads Prompts and streamVarTypes and would fail if they were
            // still null.
            if (this.IsInitialUpdate)
            {
                MMOperatingSteps_Steps_Define_ViewModel.InitializeVaVar(this);
            }
            base.OnUpdateData();
        }
        #endregion

        #region Paste Methods
        /// <summary>
        /// A null or empty sequence skips the parsing and goes straight to the base call. Each
        /// non-empty path is parsed for read access first. The value returned is the base call's
        /// alone.
        /// </summary>
        public override bool PasteVariable(IEnumerable<string> paths)
        {
            if ((paths != null) && (paths.Count() > 0))
            {
                bool success = false;
                foreach (string path in paths)
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        // The success flag is shared by reference across the loop, so a value set for
                        // one path carries into the next call.
                        this.SMVariableAccessingParse(path, VarAcessType.Read, ref success);
                    }
                }
            }
            return base.PasteVariable(paths);
        }
        #endregion

        #region View life cycle
        protected override void OnViewChanged()
        {
            // The subscription of an earlier view is dropped before it is made again, so there is one
            // at a time; it is removed when the view closes.
            IEventAggregator evtAggr = this.UnityContainer.Resolve<IEventAggregator>();
            evtAggr.GetEvent<SetFocusedVariableEvent>().Unsubscribe(this.OnSetFocusedVariableEvent);
            evtAggr.GetEvent<SetFocusedVariableEvent>().Subscribe(this.OnSetFocusedVariableEvent);

            base.OnViewChanged();
        }

        public override void OnViewClosed()
        {
            IEventAggregator evtAggr = this.UnityContainer.Resolve<IEventAggregator>();
            evtAggr.GetEvent<SetFocusedVariableEvent>().Unsubscribe(this.OnSetFocusedVariableEvent);

            base.OnViewClosed();
        }

        private void OnSetFocusedVariableEvent(SetFocusedVariableEventArgs args)
        {
            if (args.DataPath == this.ExpandDataPath("@main"))
            {
                // child_ids of FVN_VARIABLE give the row order. For example, ids ["A","B","C"]
                // with name "B" give index 1, and row 1 is selected alone.
                Collection<string> childId = CxsConverter.ValueToStringCollection(this.ExpandDataPathAndGet("@main.@parent.@parent.Input.FVN_VARIABLE", "child_ids"));
                if (childId != null && childId.Count > 0)
                {
                    int index = childId.IndexOf(args.VariableName);
                    // A new collection is assigned, rather than the old one edited, so the setter
                    // raises SelectedRowIndexes and the bound view picks up the selection.
                    this.SelectedRowIndexes = new ObservableCollection<int> { index };
                }
            }
        }

        #endregion

        #region Properties
        public ICommand FindOperChangeVariablesCommand
        {
            get
            {
                if (this._findOperChangeVariablesCommand == null)
                {
                    this._findOperChangeVariablesCommand = new CxvDelegateCommand<object>(this.FindVariables_CommandExecute);
                }
                return this._findOperChangeVariablesCommand;
            }
        }

        private void FindVariables_CommandExecute(object parameter)
        {
            this.FindVariables(this.ExpandDataPath("@main.@parent.@parent.Input.SHOWDLG"), true);
            // Both refreshes run only after FindVariables returns, so whatever it changed under
            // the input paths is read back afterwards.
            this.UpdateDisplay(null);
            this.UpdateAll();
        }

        public ICommand cmdDelete_Command
        {
            get
            {
                if (this._cmdDelete_Command == null)
                {
                    this._cmdDelete_Command = new DelegateCommand<object>(this.cmdDelete_Command_Execute, this.cmdDelete_Command_CanExecute);
                }
                return this._cmdDelete_Command;
            }
        }

        /// <summary>
        /// The parameter is converted to text and removed as a child name under FVN_VARIABLE. A
        /// null parameter does nothing.
        /// </summary>
        private void cmdDelete_Command_Execute(object args)
        {
            if (args != null)
            {
                var name = CxsConverter.ValueToString(args);
                this.DeleteChildren(this.ExpandDataPath(@"@main.@parent.@parent.Input.FVN_VARIABLE"), new Collection<string> { name });
            }
        }

        private bool cmdDelete_Command_CanExecute(object parameter)
        {
            // The command is never disabled. Whether the button shows at all is decided by
            // Delete_var's IsVisibleCondition instead.
            return true;
        }

        /// <summary>
        /// Initialize the Prompt boxes
        /// </summary>
        internal static List<PromptType> VAPromptInit()
        {
            // Built only once. Later calls, from any page, return the same list. None of the
            // prompts sets HideWhenLocked or ConvertToMixedCase, so VarDefn shows every non-empty
            // value exactly as read, whatever its can_enter state.
            if (Prompts == null)
            {
                Prompts = new List<PromptType>();
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__Block,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__Block1,
                    Variable = "FVN_BLOCK"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__Stream,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__Stream1,
                    Variable = "FVN_STREAM"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__Variable,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__Variable1,
                    Variable = "FVN_VARIABLE"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__Substream,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__Substream1,
                    Variable = "FVN_SUBS"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__Component,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__Component1,
                    Variable = "FVN_COMPONEN"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__ParaNo,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__ParaNo1,
                    Variable = "FVN_PARAMNO"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__Attribute,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__Attribute1,
                    Variable = "FVN_ATTRIB"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__ID1,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__ID11,
                    Variable = "FVN_ID1"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__ID2,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__ID21,
                    Variable = "FVN_ID2"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__ID3,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__ID31,
                    Variable = "FVN_ID3"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__Element,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__Element1,
                    Variable = "FVN_ELEM"
                });
                Prompts.Add(new PromptType
                {
                    Text = Resources.MMCalcul_Input_Define_ViewModel__PropSet,
                    Label = Resources.MMCalcul_Input_Define_ViewModel__PropSet1,
                    Variable = "FVN_PROPSET"
                });
            }
            return Prompts;
        }

        /// <summary>
        /// A null view model leaves all three static lists untouched. The option list is read from
        /// this view model's FVN_VARTYPE, but VAVarTypeInit uses it only while VarTypes is still
        /// null, so only the first page to initialise shapes the list.
        /// </summary>
        internal static void InitializeVaVar(CxvViewModel vm)
        {
            if(vm == null)
            {
                return;
            }

            // The return values are not needed here: each method fills its static field.
            VAPromptInit();

            VAVarTypeInit(CxsConverter.ValueToStringCollection
                (vm.ExpandDataPathAndGet("@main.@parent.@parent.Input.FVN_VARTYPE", "option_list")));

            // Unlike the other two, this rebuilds streamVarTypes on every call, each time with the
            // same 18 codes.
            StreamVarList();
        }

        /// <summary>
        /// Initialize the Variable Types list box
        /// </summary>
        internal static List<VarType> VAVarTypeInit(Collection<string> oplist)
        {
            // Once VarTypes is set, oplist is ignored and the existing list is returned.
            if (VarTypes == null)
            {
                VarTypes = new List<VarType>();
                VarTypes.Add(new VarType { MCase = "Balance-Var", UCase = "BALANCE-VAR" });
                VarTypes.Add(new VarType { MCase = "Bi-Cor-El", UCase = "BI-COR-EL" });
                VarTypes.Add(new VarType { MCase = "Bi-Cor-Vec", UCase = "BI-COR-VEC" });
                VarTypes.Add(new VarType { MCase = "Bi-Param", UCase = "BI-PARAM" });
                VarTypes.Add(new VarType { MCase = "Block-Var", UCase = "BLOCK-VAR" });
                VarTypes.Add(new VarType { MCase = "Block-Vec", UCase = "BLOCK-VEC" });
                VarTypes.Add(new VarType { MCase = "Byprod-Var", UCase = "BYPROD-VAR" });
                VarTypes.Add(new VarType { MCase = "Capital-Var", UCase = "CAPITAL-VAR" });
                VarTypes.Add(new VarType { MCase = "Cblock-Var", UCase = "CBLOCK-VAR" });
                VarTypes.Add(new VarType { MCase = "Chem-Var", UCase = "CHEM-VAR" });
                VarTypes.Add(new VarType { MCase = "Compattr-Var", UCase = "COMPATTR-VAR" });
                VarTypes.Add(new VarType { MCase = "Compattr-Vec", UCase = "COMPATTR-VEC" });
                VarTypes.Add(new VarType { MCase = "Config-Var", UCase = "CONFIG-VAR" });
                VarTypes.Add(new VarType { MCase = "Cont-Var", UCase = "CONT-VAR" });
                VarTypes.Add(new VarType { MCase = "Costing-Utility-Var", UCase = "UTILITY-VAR" });
                VarTypes.Add(new VarType { MCase = "Group-Param", UCase = "GROUP-PARAM" });
                VarTypes.Add(new VarType { MCase = "Group-Bi-Param", UCase = "GROUP-BI-PAR" });
                VarTypes.Add(new VarType { MCase = "Group-Bi-Cor-El", UCase = "GR-BI-COR-EL" });
                VarTypes.Add(new VarType { MCase = "Heat-Duty", UCase = "HEAT-DUTY" });
                VarTypes.Add(new VarType { MCase = "Heat-Temp", UCase = "HEAT-TEMP" });
                VarTypes.Add(new VarType { MCase = "Heat-T-End", UCase = "HEAT-TEND" });
                VarTypes.Add(new VarType { MCase = "Labor-Var", UCase = "LABOR-VAR" });
                VarTypes.Add(new VarType { MCase = "Local-Param", UCase = "LOCAL-PARAM" });
                VarTypes.Add(new VarType { MCase = "Mass-Flow", UCase = "MASS-FLOW" });
                VarTypes.Add(new VarType { MCase = "Mass-Frac", UCase = "MASS-FRAC" });
                VarTypes.Add(new VarType { MCase = "Meas-Var", UCase = "MEAS-VAR" });
                VarTypes.Add(new VarType { MCase = "Mole-Flow", UCase = "MOLE-FLOW" });
                VarTypes.Add(new VarType { MCase = "Mole-Frac", UCase = "MOLE-FRAC" });
                VarTypes.Add(new VarType { MCase = "NC-Cor-El", UCase = "NC-COR-EL" });
                VarTypes.Add(new VarType { MCase = "NC-Cor-Vec", UCase = "NC-COR-VEC" });
                VarTypes.Add(new VarType { MCase = "NC-Param", UCase = "NC-PARAM" });
                VarTypes.Add(new VarType { MCase = "Oper-Cost-Var", UCase = "OPER-COST-VA" });
                VarTypes.Add(new VarType { MCase = "Parameter", UCase = "PARAMETER" });
                VarTypes.Add(new VarType { MCase = "Presr-Var", UCase = "PRESR-VAR" });
                VarTypes.Add(new VarType { MCase = "Product-Var", UCase = "PRODUCT-VAR" });
                VarTypes.Add(new VarType { MCase = "Profit-Var", UCase = "PROFIT-VAR" });
                VarTypes.Add(new VarType { MCase = "PSD-Var", UCase = "SUBSATTR-VAR" });
                VarTypes.Add(new VarType { MCase = "PSD-Vec", UCase = "SUBSATTR-VEC" });
                VarTypes.Add(new VarType { MCase = "Q-Vec", UCase = "QVEC" });
                VarTypes.Add(new VarType { MCase = "Raw-Mat-Var", UCase = "RAW-MAT-VAR" });
                VarTypes.Add(new VarType { MCase = "React-Var", UCase = "REACT-VAR" });
                VarTypes.Add(new VarType { MCase = "Sensor-Var", UCase = "SENSOR-VAR" });
                VarTypes.Add(new VarType { MCase = "Startup-Var", UCase = "STARTUP-VAR" });
                VarTypes.Add(new VarType { MCase = "StdVol-Flow", UCase = "STDVOL-FLOW" });
                VarTypes.Add(new VarType { MCase = "StdVol-Frac", UCase = "STDVOL-FRAC" });
                VarTypes.Add(new VarType { MCase = "Stream-Cost", UCase = "STREAM-COST" });
                VarTypes.Add(new VarType { MCase = "Stream-Prop", UCase = "STREAM-PROP" });
                VarTypes.Add(new VarType { MCase = "Stream-Var", UCase = "STREAM-VAR" });
                VarTypes.Add(new VarType { MCase = "Stream-Vec", UCase = "STREAM-VEC" });
                VarTypes.Add(new VarType { MCase = "Substrm-Vec", UCase = "SUBSTRM-VEC" });
                VarTypes.Add(new VarType { MCase = "T-Vec", UCase = "TVEC" });
                VarTypes.Add(new VarType { MCase = "Unary-Cor-El", UCase = "UNARY-COR-EL" });
                VarTypes.Add(new VarType { MCase = "Unary-Param", UCase = "UNARY-PARAM" });
                VarTypes.Add(new VarType { MCase = "Unit-Var", UCase = "UNIT-VAR" });
                VarTypes.Add(new VarType { MCase = "Utility-Var", UCase = "UTILITY" });
                VarTypes.Add(new VarType { MCase = "Un-Cor-Vec", UCase = "UN-COR-VEC" });
                VarTypes.Add(new VarType { MCase = "Waste-Var", UCase = "WASTE-VAR" });
                VarTypes.Add(new VarType { MCase = "Work-Cap-Var", UCase = "WORK-CAP-VAR" });
                VarTypes.Add(new VarType { MCase = "Work-Power", UCase = "WORK-POWER" });

                // Filtering example: oplist ["MASS-FLOW","BLOCK-VAR","FOO-BAR"]. Walking the table
                // gives Block-Var, then Mass-Flow, in table order rather than option order.
                // FOO-BAR matches nothing and is appended as "Foo-Bar". Matching is an exact,
                // case-sensitive comparison with UCase.
                List<VarType> newVarTypes = new List<VarType>();
                if ((oplist != null) && (oplist.Count > 0))
                {
                    string[] oplistValues = new string[oplist.Count];
                    // ifMatched[i] records whether option i found a table entry. Unmatched options
                    // are appended afterwards.
                    bool[] ifMatched = new bool[oplist.Count];
                    for (int i = 0; i < oplist.Count; i++)
                    {
                        oplistValues[i] = oplist[i];
                        ifMatched[i] = false;
                    }
                    foreach (VarType vt in VarTypes)
                    {
                        for (int i = 0; i < oplistValues.Length; i++)
                        {
                            // The break stops at the first option that matches. If an option
                            // appears twice, such as "MASS-FLOW" twice, only the first copy is
                            // marked, and the second is later appended as a separate generated
                            // entry.
                            if (oplistValues[i] == vt.UCase)
                            {
                                newVarTypes.Add(vt);
                                ifMatched[i] = true;
                                break;
                            }
                        }
                    }

                    for (int i = 0; i < ifMatched.Length; i++)
                    {
                        if (!ifMatched[i])
                        {
                            // Generated entries keep the option text as UCase and get a mixed-case
                            // display name, such as "FOO-BAR" giving "Foo-Bar".
                            newVarTypes.Add(new VarType { UCase = oplistValues[i], MCase = StrConvMixCase(oplistValues[i]) });
                        }
                    }

                    // The list is replaced only when oplist has entries. A null or empty oplist
                    // keeps the full table.
                    VarTypes = newVarTypes;
                }
            }
            return VarTypes;
        }

        internal static List<string> StreamVarList()
        {
            // These are UCase codes. VarDefn compares them with the type value exactly as read
            // from FVN_VARTYPE.
            streamVarTypes = new List<string>();
            streamVarTypes.Add("COMPATTR-VAR");
            streamVarTypes.Add("COMPATTR-VEC");
            streamVarTypes.Add("HEAT-DUTY");
            streamVarTypes.Add("HEAT-TEMP");
            streamVarTypes.Add("HEAT-TEND");
            streamVarTypes.Add("MASS-FLOW");
            streamVarTypes.Add("MASS-FRAC");
            streamVarTypes.Add("MOLE-FLOW");
            streamVarTypes.Add("MOLE-FRAC");
            streamVarTypes.Add("SUBSATTR-VAR");
            streamVarTypes.Add("SUBSATTR-VEC");
            streamVarTypes.Add("QVEC");
            streamVarTypes.Add("STDVOL-FLOW");
            streamVarTypes.Add("STDVOL-FRAC");
            streamVarTypes.Add("STREAM-COST");
            streamVarTypes.Add("STREAM-PROP");
            streamVarTypes.Add("TVEC");
            streamVarTypes.Add("WORK-POWER");
            return streamVarTypes;
        }

        /// <summary>
        /// Convert string InpVal to a mixed case version: in each part separated by "-"
        /// the first character is upper case and the rest lower case.
        /// Numeric values are returned unchanged.
        /// </summary>
        public static string StrConvMixCase(string InpVal)
        {
            string prmLong = "";
            try
            {
                int iConv = 0;

                // Text that parses as an int, such as "12" or "-5", is returned as given.
                if (int.TryParse(InpVal, out iConv))
                {
                    return InpVal;
                }

                // A null input throws here. The catch swallows it, and prmLong is still empty, so
                // the result is "".
                string[] sVect = InpVal.Split('-');
                for (int i = 0; i < sVect.Length; i++)
                {
                    if (sVect[i].Length > 1)
                    {
                        // Parts longer than one character become capital plus lower case, and
                        // single characters are upper-cased. For example, "MASS-FLOW" gives
                        // "Mass-Flow", and "a-b" gives "A-B".
                        sVect[i] = sVect[i].Substring(0, 1).ToUpper() + sVect[i].Substring(1).ToLower();
                    }
                    else
                    {
                        if (sVect[i].Length > 0)
                        {
                            sVect[i] = sVect[i].ToUpper();
                        }
                    }
                }
                // Rejoins the parts with "-" between them, so empty parts from leading, trailing
                // or doubled separators stay in place: "--x" gives "--X".
                for (int i = 0; i < sVect.Length - 1; i++)
                {
                    prmLong = prmLong + sVect[i] + "-";
                }
                prmLong = prmLong + sVect[sVect.Length - 1];

            }
            catch
            {
                //do nothing.
            }
            return prmLong;
        }

        /// <summary>
        /// <para>This Property allows a collection of indices of selected rows to be bound to the<br/>
        /// list view.  This should allow for multi-selection of rows.</para>
        /// </summary>
        public ObservableCollection<int> SelectedRowIndexes
        {
            get
            {
                return this._selectedRowIndexes;
            }
            // Only assigning a whole collection raises SelectedRowIndexes. Adding to or removing
            // from the current collection does not go through this setter.
            set
            {
                this._selectedRowIndexes = value;
                this.OnPropertyChanged("SelectedRowIndexes");
            }
        }
        #endregion

        #region Class Implementation

        #region DefineVariablesGridData
        public static readonly CxvPropertyDeclaration DefineVariablesGridData_Property = CxvPropertyDeclaration.Register("DefineVariablesGridData",
            typeof(MMOperatingSteps_Steps_Define_ViewModel),
            new CxvVectorProperty() { IndexBasis = new CxvChildCountIndexBasis() { DataPath = "@main.@parent.@parent.Input.FVN_VARIABLE", Name = "y", UseChildId = false, ProxyRow =  false}, ItemType = typeof(DefineVariablesGridData_ItemTemplate) });

        public object DefineVariablesGridData
        {
            get
            {
                return this.GetValue(DefineVariablesGridData_Property);
            }
        }

        public class DefineVariablesGridData_ItemTemplate : MMViewModel
        {
            #region VarName_var
            /// <summary>
            /// The name column binds FVN_VARIABLE at the row index. The other columns bind
            /// FVN_INIT_VAL, FVN_UOM and APPROACH at the same index, so one row spans parallel
            /// input arrays.
            /// </summary>
            public static readonly CxvPropertyDeclaration VarName_var_Property = CxvPropertyDeclaration.Register("VarName_var",
                            typeof(DefineVariablesGridData_ItemTemplate),
                            new CxvVariableProperty() { DataPath = "@main.@parent.@parent.Input.FVN_VARIABLE.@y", ExposeAs = CxvVariableTypeCode.CTLIST, DisplayedCase = CxsDisplayedCase.Mixed, IsEntered = false, IsReadOnly = false });

            public Object VarName_var
            {
                get
                {
                    return this.GetValue(VarName_var_Property);
                }
            }
            #endregion

            #region TriggerValue_var
            public static readonly CxvPropertyDeclaration TriggerValue_var_Property = CxvPropertyDeclaration.Register("TriggerValue_var",
                            typeof(DefineVariablesGridData_ItemTemplate),
                            new CxvVariableProperty() { DataPath = "@main.@parent.@parent.Input.FVN_INIT_VAL.@y" });

            public Object TriggerValue_var
            {
                get
                {
                    return this.GetValue(TriggerValue_var_Property);
                }
            }
            #endregion

            #region TriggerValueUnits_var
            public static readonly CxvPropertyDeclaration TriggerValueUnits_var_Property = CxvPropertyDeclaration.Register("TriggerValueUnits_var",
                            typeof(DefineVariablesGridData_ItemTemplate),
                            new CxvVariableProperty() { DataPath = "@main.@parent.@parent.Input.FVN_UOM.@y" });

            public Object TriggerValueUnits_var
            {
                get
                {
                    return this.GetValue(TriggerValueUnits_var_Property);
                }
            }
            #endregion

            #region ApproachFrom_var
            public static readonly CxvPropertyDeclaration ApproachFrom_var_Property = CxvPropertyDeclaration.Register("ApproachFrom_var",
                            typeof(DefineVariablesGridData_ItemTemplate),
                            new CxvVariableProperty() { DataPath = "@main.@parent.@parent.Input.APPROACH.@y" });

            public Object ApproachFrom_var
            {
                get
                {
                    return this.GetValue(ApproachFrom_var_Property);
                }
            }
            #endregion

            #region Delete_var
            /// <summary>
            /// The delete button is hidden for rows whose variable name value is the empty string.
            /// </summary>
            public static readonly CxvPropertyDeclaration Delete_var_Property = CxvPropertyDeclaration.Register("Delete_var",
                            typeof(DefineVariablesGridData_ItemTemplate),
                            new CxvCmdButtonProperty() { IsVisibleCondition = new CxvLogicalTest() { PropertyPath = "VarName_var.Value", Operator = CxvLogicalOperator.NotEqual, Value = string.Empty } });

            public Object Delete_var
            {
                get
                {
                    return this.GetValue(Delete_var_Property);
                }
            }
            #endregion

            #region Definition

            /// <summary>
            /// A new object is built on every read, so each read runs VarDefn in full, including
            /// its write to FVN_DESCRIPT.
            /// </summary>
            public object VarDefinition
            {
                get
                {
                    return new CxvManualVariableData
                    {
                        IsReadOnly = true,
                        Value = VarDefn
                    };
                }
            }
            /// <summary>
            /// Joins the non-empty prompt values with ".", in Prompts order. For example, with type
            /// "MASS-FLOW", Stream "S1" and Component "WATER" and the other prompts empty, the
            /// result is "S1.MASS-FLOW.WATER". Needs Prompts and streamVarTypes to be filled first.
            /// </summary>
            public string VarDefn
            {
                get
                {
                    string definition = "";
                    string ifStream = "";

                    string index = CxsConverter.ValueToString(this.ResolveParameter("y"));
                    // Detaching and clearing first means the watch records only this call's reads,
                    // and the handler is never attached twice.
                    watch.PropertyDependencyChanged -= watch_PropertyDependencyChanged; 
                    watch.Clear();
                    // Passing the watch records the type path as a dependency of this row's
                    // definition.
                    string vType = CxsConverter.ValueToString(this.ExpandDataPathAndGet("@main.@parent.@parent.Input.FVN_VARTYPE." + index, "value", null, watch));
                    // When the type has no value, an empty text is returned and the watch is
                    // re-armed on the type, so setting it later raises VarDefinition.
                    if (vType == null)
                    {
                        watch.PropertyDependencyChanged += watch_PropertyDependencyChanged;
                        return definition;
                    }

                    // ifStream ends up equal to vType when the type is a stream code, and empty
                    // otherwise.
                    foreach (var item in MMOperatingSteps_Steps_Define_ViewModel.streamVarTypes)
                    {
                        if (item == vType)
                            ifStream = vType;
                    }

                    foreach (PromptType pt in MMOperatingSteps_Steps_Define_ViewModel.Prompts)
                    {
                        // Both the value and the can_enter flag of each prompt at this row's index
                        // are recorded in the watch.
                        string ptValue = CxsConverter.ValueToString(this.ExpandDataPathAndGet("@main.@parent.@parent.Input." + pt.Variable + "." + index,
                            "value", null, watch));
                        string ptLocked = CxsConverter.ValueToString(this.ExpandDataPathAndGet("@main.@parent.@parent.Input." + pt.Variable + "." + index,
                            "can_enter", null, watch));
                        // A missing can_enter counts as "0", which would hide the value only for
                        // prompts with HideWhenLocked set.
                        if (ptLocked == null) ptLocked = "0";
                        if (!string.IsNullOrEmpty(ptValue))
                        {
                            if (!pt.HideWhenLocked || (ptLocked == "1"))
                            {
                                if (pt.ConvertToMixedCase)
                                {
                                    ptValue = MMOperatingSteps_Steps_Define_ViewModel.StrConvMixCase(ptValue);
                                }
                                // For these two variables a localized legend of what 0 and 1 mean
                                // is appended to the value. For example, "FILTER" is followed by
                                // the disable and enable filtration texts.
                                if (pt.Variable == "FVN_VARIABLE" && (ptValue == "CONTROL-MODE" || ptValue == "FILTER"))
                                {
                                    string append = string.Empty;
                                    if (ptValue == "CONTROL-MODE")
                                        append = " (0 - " + Resources.PID_Automatic + ", 1 - " + Resources.PID_Manual + ")";
                                    else if (ptValue == "FILTER")
                                        append = " (0 - " + Resources.BatchOp_DisableFiltration + ", 1 - " + Resources.BatchOp_EnableFiltration + ")";
                                    ptValue = ptValue + append;
                                }
                                definition = definition + ptValue + ".";
                                if (!string.IsNullOrEmpty(ifStream))
                                {
                                    // The stream type goes in once, right after the first value
                                    // appended, and is then cleared so it is not repeated.
                                    definition = definition + ifStream + ".";
                                    ifStream = "";
                                }
                            }
                        }
                    }
                    // Removes the single trailing dot. When no prompt had a value, the definition
                    // stays "".
                    if (definition.EndsWith("."))
                    {
                        definition = definition.Substring(0, definition.Length - 1);
                    }
                    // The watch was cleared above, so the handler is attached again only when this
                    // call recorded reads.
                    if (!watch.IsEmpty) watch.PropertyDependencyChanged += watch_PropertyDependencyChanged;
                        
                    // The definition is written to FVN_DESCRIPT at the same index on every read,
                    // even when it has not changed.
                    this.ExpandDataPathAndSet("@main.@parent.@parent.Input.FVN_DESCRIPT." + index, "value", definition);
                    return definition;
                }
            }

            /// <summary>
            /// Each row has its own watch, so a change in one row's inputs raises only that row's
            /// VarDefinition.
            /// </summary>
            private readonly CxvPropertyWatch watch = new CxvPropertyWatch();

            private void watch_PropertyDependencyChanged(object sender, EventArgs e)
            {
                // Raising VarDefinition makes the binding read it again, which rebuilds the
                // definition and re-arms the watch.
                this.OnPropertyChanged("VarDefinition");
            }

            #endregion

            #region Constructor
            public DefineVariablesGridData_ItemTemplate()
            {
            }
            #endregion
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Variable names an input under "Input". Its value at the row index supplies one segment of a
    /// row's definition.
    /// </summary>
    internal class PromptType
    {
        public string Text;
        public string Label;
        public string Variable;
        public bool HideWhenLocked = false;
        public bool ConvertToMixedCase = false;
    };

    internal class VarType
    {
        /// <summary>
        /// UCase is compared with the FVN_VARTYPE option values, and MCase is the text shown for
        /// that type.
        /// </summary>
        public string UCase;

        public string MCase;
        public int[] PromptIndex;
    };
}
