/*
 * Backs a tab page that edits one operating step. It covers a grid of operating changes and a grid
 * of stop-criterion variables, plus the stop option, duration, stop time and maximum duration
 * fields, all bound to nodes under @main.Input. On the first data update it fills static prompt
 * and var-type tables and builds VariableNameList from the option ids of the set-value node,
 * keeping the list fresh through a property watch. Each grid row is a nested item template keyed
 * by a child id passed as parameter 'y'. A row's VarDefn getter joins that child's FVN_* values
 * into a dotted label and re-raises VarDefinition when those nodes change. Picking the localized
 * create-new entry in a row, or pressing a find button, opens a variable-finder dialog, diffs
 * VariableNameList before and after, and writes each newly found name as a child id.
 */
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.AspenCxs.CxsViewModel.ViewData;
using BelneLia.LanroVex.Localization;
using BelneLia.LanroVex.Localization.Properties;
using BelneLia.LanroVex.MMControls;
using BelneLia.LanroVex.MMControls.ViewModelExtensions;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    /// <summary>
    /// Outer view model shared by both row types: rows reach _variableNameList and ItemCreateNew
    /// through ParentVM, so the list a row diffs against is whichever collection UpdateVariableList
    /// assigned most recently.
    /// </summary>
    public class MMOperatingSteps_Steps_Config_ViewModel : MMTabPageViewModel
    {
        /// <summary>
        /// Watch over the nodes read while building VariableNameList. It is null whenever the last
        /// read recorded no dependency, and UpdateVariableList then creates a fresh one on its next
        /// call.
        /// </summary>
        private CxvPropertyWatch _watchVariableList;
        private CxvPropertyWatch _watchMainPath;

        /// <summary>
        /// Bound to the name pickers of both grids. UpdateVariableList swaps in a new collection
        /// instead of editing this one, so binding targets only see changes through the
        /// VariableNameList notification that method raises.
        /// </summary>
        public ObservableCollection<string> VariableNameList
        {
            get { return _variableNameList; }
        }

        /// <summary>
        /// Localized sentinel appended as the last entry of VariableNameList. Both item templates
        /// compare a picked name against it, cancel the edit and open the finder instead of storing
        /// the text.
        /// </summary>
        private readonly string ItemCreateNew = ApwnResources.MMOperatingSteps_Steps_Config_CreateNew;
        private ObservableCollection<string> _variableNameList = new ObservableCollection<string>();

        private void UpdateVariableList()
        {
            if (_watchVariableList != null)
            {
                _watchVariableList.PropertyDependencyChanged -= _watchVariableList_PropertyDependencyChanged;
                _watchVariableList.Clear();
            }
            else
            {
                _watchVariableList = new CxvPropertyWatch();
            }

            // Passing the watch makes the lookup record its dependencies. If no options come back,
            // the list ends up holding only the create-new entry.
            var names = CxsConverter.ValueToStringCollection(ExpandDataPathAndGet("@main.Input.SET_VALUE.@id", "child_ids_options", null, _watchVariableList));
            // A new collection rather than Clear on the old one; copies taken earlier by the find
            // commands stay as they were.
            _variableNameList = new ObservableCollection<string>();
            if (names != null)
            {
                foreach (var name in names)
                {
                    _variableNameList.Add(name);
                }
            }

            // Added after the found names, so a list with two names has three entries.
            // oldList.Length in the find commands counts this entry as well.
            _variableNameList.Add(ItemCreateNew);

            // An empty watch can never notify, so it is dropped; the next call builds a fresh one.
            if (!_watchVariableList.IsEmpty)
            {
                _watchVariableList.PropertyDependencyChanged += _watchVariableList_PropertyDependencyChanged;
            }
            else
            {
                _watchVariableList = null;
            }

            OnPropertyChanged("VariableNameList");
        }

        /// <summary>
        /// Fired by the watch when an option source changes. Rebuilding also clears and re-arms the
        /// watch itself.
        /// </summary>
        private void _watchVariableList_PropertyDependencyChanged(object sender, EventArgs e)
        {
            UpdateVariableList();
        }

        private void UpdateMainPath()
        {
            if (_watchMainPath != null)
            {
                _watchMainPath.PropertyDependencyChanged -= _watchMainPath_PropertyDependencyChanged;
                _watchMainPath.Clear();
            }
            else
            {
                _watchMainPath = new CxvPropertyWatch();
            }

            ExpandDataPath("@main", _watchMainPath);
            if (!_watchMainPath.IsEmpty)
            {
                _watchMainPath.PropertyDependencyChanged += _watchMainPath_PropertyDependencyChanged;
            }
            else
            {
                _watchMainPath = null;
            }

        }
        /// <summary>
        /// Stores the newly expanded path; the setter raises UnitProceduresCxsPath so bound views
        /// follow. The watch is not cleared or re-armed here and stays subscribed from
        /// UpdateMainPath.
        /// </summary>
        private void _watchMainPath_PropertyDependencyChanged(object sender, EventArgs e)
        {
            UnitProceduresCxsPath = ExpandDataPath("@main");
        }

        /// <summary>
        /// Setup runs on the first update only. InitializeVaVar must come first, because the
        /// VarDefn getters of both grids iterate the static Prompts and streamVarTypes that it
        /// fills.
        /// </summary>
        protected override void OnUpdateData()
        {
            // IsInitialUpdate limits the static-table setup and both watch subscriptions to the
            // first update. Later updates only run the base refresh.
            if (IsInitialUpdate)
            {
                // This view model is passed so the option_list of FVN_VARTYPE is read through its
                // own @main. That list only shapes VarTypes if the table has not been built yet.
                InitializeVaVar(this);
                // Both setup calls run before base.OnUpdateData, so the grids refreshed there
                // already see VariableNameList and the main-path watch.
                UpdateVariableList();
                UpdateMainPath();
            }
            base.OnUpdateData();
        }

        /// <summary>
        /// Pastes variable paths by parsing each one in a throwaway MMViewModel resolved from the
        /// container. It returns true whenever at least one path is given, whatever the parses
        /// yield. Null or empty input falls back to the base handling.
        /// </summary>
        public override bool PasteVariable(IEnumerable<string> paths)
        {
            // Count() enumerates the sequence once here, and the foreach below enumerates it
            // again.
            if (paths != null && paths.Count() > 0)
            {
                // A fresh instance whose 'main' parameter is the parent of this step's @main, so
                // each path is parsed relative to that node rather than to the step itself.
                MMViewModel VarPathTemp = UnityContainer.Resolve<MMViewModel>();
                VarPathTemp.Parameters.Add(new CxvParameter { Name = "main", Value = ExpandDataPath("@main.@parent") });
                // Shared across all iterations and passed by ref to every parse call.
                bool success = false;
                foreach (string v in paths)
                {
                    // Null or empty entries are skipped. A list made only of empty strings still
                    // returns true.
                    if (!string.IsNullOrEmpty(v))
                    {
                        VarPathTemp.SMVariableAccessingParse(v, VarAcessType.MMPathType, ref success);
                    }
                }
                return true;

            }
            else
            {
                return base.PasteVariable(paths);
            }
        }
        #region def. - Variable
        #region Find Operation Change 按钮
        /// <summary>
        /// Created lazily on the first get and reused afterwards, so every binding receives the
        /// same command instance.
        /// </summary>
        private ICommand _findOperChangeVariablesCommand;
        public ICommand FindOperChangeVariablesCommand
        {
            get
            {
                if (_findOperChangeVariablesCommand == null)
                {
                    _findOperChangeVariablesCommand = new CxvDelegateCommand<object>(FindVariables_CommandExecute);
                }
                return _findOperChangeVariablesCommand;
            }
        }
        private void FindVariables_CommandExecute(object parameter)
        {
            // Copied into an array before the dialog runs. UpdateVariableList may replace
            // _variableNameList with a new collection meanwhile, and the earlier contents are
            // needed for the diff.
            var oldList = new string[_variableNameList.Count];
            _variableNameList.CopyTo(oldList, 0);
            FindVariables(ExpandDataPath("@main.Input.SHOWDLG_OPERATINGCHANGES"), true, false);
            // Refreshes cached data after the dialog has written its results and before
            // _variableNameList is read for the diff. If the list has not been rebuilt by then,
            // newList is empty and nothing is written.
            ResolvedCxsProvider.UpdateDataCache();

            // Keeps the order of the current list and drops every name already present before the
            // dialog, including the create-new entry.
            var newList = _variableNameList.Where(p => !oldList.Contains(p)).ToList();
            for (var i = 0; i < newList.Count; i++)
            {
                // The index grows by one per new name, starting at the old list length, and each
                // write sets the 'id' of that child.
                ExpandDataPathAndSet(string.Format("@main.Input.SET_VALUE.@id.#{0}", oldList.Length + i), "id", newList[i]);
            }
        }
        #endregion def. - cmd


        #region def. - cmdDelete_Command
        /// <summary>
        /// Created on first access and reused.
        /// </summary>
        private ICommand _cmdDelete_Command;
        /// <summary>
        /// Gets the command for selecting collapsible grid row delete by index
        /// </summary>
        public ICommand cmdDelete_Command
        {
            get
            {
                if (_cmdDelete_Command == null)
                {
                    // CanExecute always returns true, so the button is never disabled by this
                    // command.
                    _cmdDelete_Command = new DelegateCommand<object>(cmdDelete_Command_Execute, cmdDelete_Command_CanExecute);
                }
                return _cmdDelete_Command;
            }
        }

        /// <summary>
        /// Invoked when the command for selecting collapsible grid row delete by index gets executed
        /// </summary>
        /// <param name="args"></param>
        private void cmdDelete_Command_Execute(object args)
        {
            // A null argument is ignored. Otherwise the argument's string form names the one child
            // to remove.
            if (args != null)
            {
                string strArgVal = CxsConverter.ValueToString(args);
                // Removes a single child of @main.Input.SET_VALUE.@id, wrapped in a one-element
                // collection because DeleteChildren takes a list.
                DeleteChildren(ExpandDataPath("@main.Input.SET_VALUE.@id"), new Collection<string> { strArgVal }, false);
            }
        }

        /// <summary>
        /// This checks if the command Can Execute.
        /// </summary>
        /// <returns>Returns True always since command must be invoked to delete row by index</returns>
        private bool cmdDelete_Command_CanExecute(object parameter)
        {
            return true;
        }
        #endregion def. - cmdDelete_Command
        #region def. - SelectedRowIndexes
        /// <summary>
        /// Plain storage for the view's selection; setting it raises no change notification.
        /// </summary>
        private ObservableCollection<int> _SelectedRowIndexes;

        /// <summary>
        /// Gets or sets the SelectedRowIndexes, which holds the selected rows indexes in a collection.
        /// </summary>
        public ObservableCollection<int> SelectedRowIndexes
        {
            get { return _SelectedRowIndexes; }
            set { _SelectedRowIndexes = value; }
        }
        #endregion def. - SelectedRowIndexes


        #region def. - Edit_Tool
        /// <summary>
        /// Created lazily with no CanExecute delegate, so it is always executable.
        /// </summary>
        DelegateCommand<object> _cmdEdit_Command;
        public DelegateCommand<object> cmdEdit_Command
        {
            get
            {
                if (_cmdEdit_Command == null)
                {
                    _cmdEdit_Command = new DelegateCommand<object>(this.cmdEdit_CommandExecuted);
                }
                return _cmdEdit_Command;
            }
        }
        /// <summary>
        /// Jumps to the step's parent node in a new tab and then asks that view to focus the chosen
        /// variable. Any argument that is not a non-empty string is ignored.
        /// </summary>
        private void cmdEdit_CommandExecuted(object obj)
        {
            var varName = obj as string;
            if (!string.IsNullOrEmpty(varName))
            {
                // Navigation is requested first. The focus event below is queued rather than sent
                // at once.
                GoToNodeEx(ExpandDataPath("@main.@parent"), ApwnResources.MMOperatingSteps_StepsManager_Header1, true);
                // ContextIdle is below the input, loaded and render priorities, so the event is
                // published only after that pending dispatcher work has run.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(
                 () =>
                 {
                     // Checked inside the deferred action because it runs later, when the
                     // container may no longer be set.
                     if (UnityContainer != null)
                         this.UnityContainer.Resolve<IEventAggregator>().GetEvent<SetFocusedVariableEvent>().Publish(new SetFocusedVariableEventArgs(varName, ExpandDataPath("@main.@parent")));
                 }));
            }
        }
        /// <summary>
        /// Turns a data path into the node path GoToNode expects. Example:
        /// 'X.Data.Blocks.B1.Subobjects.S' loses 'Data.' to give 'X.Blocks.B1.Subobjects.S', is cut
        /// to 'Blocks.B1.Subobjects.S', and then drops '.Subobjects' to give 'Blocks.B1.S'.
        /// </summary>
        private void GoToNodeEx(string path, string tabName = null, bool useNewTab = false)
        {
            // The test is on the raw path, so any path containing 'Blocks' anywhere takes this
            // branch.
            if (path.Contains("Blocks"))
            {
                // The cut position is taken from the path after "Data." is removed.
                path = path.Replace("Data.", "");
                path = path.Substring(path.IndexOf("Blocks"));
            }
            // if in a template
            else
            {
                // Paths without 'Blocks' only lose this fixed prefix and keep everything else.
                path = path.Replace("Top.appModelV8.", "");
            }
            // Applied on both branches, and Replace removes every occurrence, not just the first.
            path = path.Replace(".Subobjects", "");

            base.GoToNode(path, tabName, useNewTab);
        }


        #endregion def. - Edit_Tool

        #endregion def. - Variable
        #region OneGrid2_Grid_ItemTemplate
        public class OperatingChangesGridData_ItemTemplate : MMViewModel
        {
            /// <summary>
            /// True while a deferred finder run is pending. During that time a create-new pick is
            /// not intercepted and goes on to the base handling.
            /// </summary>
            bool isCreatingNewVariable;

            /// <summary>
            /// Records the FVN_* nodes that VarDefn read. It belongs to this row and is cleared at
            /// the start of each full VarDefn evaluation.
            /// </summary>
            private readonly CxvPropertyWatch watch = new CxvPropertyWatch();

            /// <summary>
            /// Null when the row's parent is some other view model type.
            /// </summary>
            public MMOperatingSteps_Steps_Config_ViewModel ParentVM
            {
                get { return Parent as MMOperatingSteps_Steps_Config_ViewModel; }
            }

            /// <summary>
            /// When the name cell is set to the create-new sentinel, the change is cancelled so the
            /// sentinel text is never stored, and the finder starts instead. The match ignores case
            /// and uses the invariant culture.
            /// </summary>
            protected override void OnSubPropertyDataChanging(SubPropertyDataChangingEventArgs args)
            {
                if (args.Property == VarName_var_Property.Metadata && args.SubPropertyName == "Value" && !isCreatingNewVariable
                     && string.Equals(args.NewValue as string, ParentVM.ItemCreateNew, StringComparison.InvariantCultureIgnoreCase))
                {
                    CreateNewVariable();
                    args.Cancel = true;
                }
                // The base still runs after Cancel is set, so it sees the cancelled arguments.
                base.OnSubPropertyDataChanging(args);
            }

            /// <summary>
            /// Snapshots the name list, then defers the finder and the write-back to the dispatcher
            /// at Input priority. The dialog therefore opens only after the cancelled edit's
            /// handling has returned.
            /// </summary>
            private void CreateNewVariable()
            {
                isCreatingNewVariable = true;
                var oldList = new string[ParentVM._variableNameList.Count];
                ParentVM._variableNameList.CopyTo(oldList, 0);
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(
                   () =>
                   {
                       FindVariables(ExpandDataPath("@main.Input.SHOWDLG_OPERATINGCHANGES"), true, false);
                       ParentVM.ResolvedCxsProvider.UpdateDataCache();
                       // The diff is taken against whatever list the parent holds after the cache
                       // refresh; names present before the pick are excluded.
                       var newList = ParentVM._variableNameList.Where(p => !oldList.Contains(p)).ToList();
                       if (newList.Count > 0)
                       {
                           for (int i = 0; i < newList.Count; i++)
                           {
                               var stream = newList[i];
                               // The first new name is written into this row's own child, which
                               // the cancelled pick left unchanged. Later names become new
                               // children appended at the end.
                               if (i == 0)
                               {
                                   // ref VariableData Path cannot be with "#" at the end.
                                   ExpandDataPathAndSet("@main.Input.SET_VALUE.@id.@y", "id", stream);
                               }
                               else
                               {
                                   // Refreshing before each count read makes child_count include
                                   // the child written in the previous pass. Example: with 4
                                   // children, the second name goes to #4, and a third, after the
                                   // refresh shows 5, goes to #5.
                                   ParentVM.ResolvedCxsProvider.UpdateDataCache();
                                   int? lastIndex = CxsConverter.ValueToInt32(ParentVM.ExpandDataPathAndGet("@main.Input.SET_VALUE.@id", "child_count"));
                                   // A missing or non-integer count is treated as 0, so the name
                                   // is written to #0.
                                   if (!lastIndex.HasValue) lastIndex = 0;
                                   ParentVM.ExpandDataPathAndSet(string.Format("@main.Input.SET_VALUE.@id.#{0}", lastIndex), "id", stream);
                               }
                           }
                           // Raised on the row. The override below therefore also runs its
                           // trailing-placeholder cleanup after the new children are in place.
                           OnPropertyChanged("VariableNameList");
                       }

                       // Reset only at the end of the deferred action, so the guard spans the
                       // whole finder run.
                       isCreatingNewVariable = false;
                   }));
            }

            /// <summary>
            /// Fires when any node VarDefn read changes, so the grid re-reads VarDefinition and
            /// rebuilds the label.
            /// </summary>
            private void watch_PropertyDependencyChanged(object sender, EventArgs e)
            {
                OnPropertyChanged("VarDefinition");
            }

            /// <summary>
            /// After every property notification on the row, removes a trailing placeholder child,
            /// one whose id starts with '#', from SET_VALUE and from STOP_VALUE. Only the last
            /// child of each is checked, and at most one is removed per node per notification.
            /// </summary>
            protected override void OnPropertyChanged(string propertyName)
            {
                base.OnPropertyChanged(propertyName);
                // A null result, for example when the node has no child list, skips the check for
                // SET_VALUE.
                string[] valSets = CxsConverter.ValueToStringArray(ExpandDataPathAndGet("@main.Input.SET_VALUE.@id", "child_ids"));
                if (valSets != null && valSets[valSets.Length - 1].StartsWith("#"))
                {
                    DeleteChild("@main.Input.SET_VALUE.@id", valSets.Length - 1);
                }
                // The same check runs for the stop-criterion node, even though this row belongs to
                // the operating-changes grid.
                string[] valStops = CxsConverter.ValueToStringArray(ExpandDataPathAndGet("@main.Input.STOP_VALUE.@id", "child_ids"));
                if (valStops != null && valStops[valStops.Length - 1].StartsWith("#"))
                {
                    DeleteChild("@main.Input.STOP_VALUE.@id", valStops.Length - 1);
                }

            }

            /// <summary>
            /// Name picker for the row. It is bound to the row's SET_VALUE child and exposed as an
            /// operating-set input, and the create-new interception matches against this
            /// declaration's metadata.
            /// </summary>
            public static readonly CxvPropertyDeclaration VarName_var_Property = CxvPropertyDeclaration.Register(
                                                                              "VarName_var",
                                                                              typeof(OperatingChangesGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  DataPath = "@main.Input.SET_VALUE.@id.@y",
                                                                                  ExposeAs = CxvVariableTypeCode.OPERSET_INPUT,
                                                                              });

            #region VarName:var // VARIABLE
            public object VarName_var
            {
                get { return GetValue(VarName_var_Property); }
            }
            #endregion

            /// <summary>
            /// Shares the name cell's DataPath, so it edits the same SET_VALUE child. It is enabled
            /// only once the name cell holds a non-empty value.
            /// </summary>
            public static readonly CxvPropertyDeclaration NewValue_var_Property = CxvPropertyDeclaration.Register(
                                                                              "NewValue_var",
                                                                              typeof(OperatingChangesGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  IsEnabledCondition = new CxvLogicalTest
                                                                                  {
                                                                                      PropertyPath = "VarName_var.Value",
                                                                                      Operator = CxvLogicalOperator.IsNotEqual,
                                                                                      Value = string.Empty
                                                                                  },
                                                                                  DataPath = "@main.Input.SET_VALUE.@id.@y",
                                                                              });

            #region NewValue:var
            public object NewValue_var
            {
                get { return GetValue(NewValue_var_Property); }
            }
            #endregion

            /// <summary>
            /// Units for the row's new value, taken from the SET_UOM child with the same id and
            /// enabled under the same condition.
            /// </summary>
            public static readonly CxvPropertyDeclaration NewValueUnits_var_Property = CxvPropertyDeclaration.Register(
                                                                              "NewValueUnits_var",
                                                                              typeof(OperatingChangesGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  IsEnabledCondition = new CxvLogicalTest
                                                                                  {
                                                                                      PropertyPath = "VarName_var.Value",
                                                                                      Operator = CxvLogicalOperator.IsNotEqual,
                                                                                      Value = string.Empty
                                                                                  },
                                                                                  DataPath = "@main.Input.SET_UOM.@id.@y",
                                                                                  ExposeAs = CxvVariableTypeCode.UNITS,
                                                                              });

            #region NewValueUnits:var
            public object NewValueUnits_var
            {
                get { return GetValue(NewValueUnits_var_Property); }
            }
            #endregion

            /// <summary>
            /// Enabled by the RAMPVAL node under CC Nodes rather than by the row's name. When the
            /// cell is disabled and has no value, its unit is hidden.
            /// </summary>
            public static readonly CxvPropertyDeclaration RampTime_var_Property = CxvPropertyDeclaration.Register(
                                                                              "RampTime_var",
                                                                              typeof(OperatingChangesGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  IsEnabledCondition = new CxvLogicalTest
                                                                                  {
                                                                                      DataPath = "@main.CC Nodes.RAMPVAL.@id.@y",
                                                                                  },
                                                                                  HideUnitWhenNullValueAndDisabled = true,
                                                                                  DataPath = "@main.Input.RAMP_TIME.@id.@y",
                                                                              });

            #region RampTime:var
            public object RampTime_var
            {
                get { return GetValue(RampTime_var_Property); }
            }
            #endregion

            /// <summary>
            /// Visible only when the row has a name, so rows without one show no delete button.
            /// </summary>
            public static readonly CxvPropertyDeclaration Delete_var_Property = CxvPropertyDeclaration.Register(
                                                                              "Delete_var",
                                                                              typeof(OperatingChangesGridData_ItemTemplate),
                                                                              new CxvCmdButtonProperty
                                                                              {
                                                                                  IsVisibleCondition = new CxvLogicalTest
                                                                                  {
                                                                                      PropertyPath = "VarName_var.Value",
                                                                                      Operator = CxvLogicalOperator.IsNotEqual,
                                                                                      Value = string.Empty
                                                                                  },
                                                                              });

            #region Delete:var
            public object Delete_var
            {
                get { return GetValue(Delete_var_Property); }
            }
            #endregion
            #region VarDefinition:Value
            /// <summary>
            /// Property [Combination of Variables with property 'Prompt']
            /// </summary>
            public object VarDefinition
            {
                // Wraps VarDefn in a new read-only value object on every get. The watch handler
                // raises VarDefinition, which makes bindings call this getter again.
                get
                {
                    return new CxvManualVariableData
                    {
                        IsReadOnly = true,
                        Value = VarDefn
                    };
                }
            }
            #endregion


            /// <summary>
            /// Builds the row's dotted label from the FVN_* nodes at the row's index, in Prompts
            /// order, putting the stream var type once right after the first value shown. Example:
            /// vartype MASS-FLOW, FVN_STREAM 'S1', FVN_COMPONEN 'H2O' and the rest empty give
            /// 'S1.MASS-FLOW.H2O'. Rows without an id, or with a placeholder id, get null.
            /// </summary>
            public string VarDefn
            {
                get
                {
                    var definition = "";
                    var combine = "";
                    // 'y' is the child id the vector property gave this row, used as the last path
                    // segment of every FVN_* read.
                    var index = CxsConverter.ValueToString(ResolveParameter("y"));
                    if (string.IsNullOrEmpty(index) || index.StartsWith("#"))
                    {
                        return null;
                    }
                    // The handler is detached before Clear and reattached only after all reads, so
                    // the watch holds exactly the dependencies of this evaluation.
                    watch.PropertyDependencyChanged -= watch_PropertyDependencyChanged;
                    watch.Clear();
                    var vtype = CxsConverter.ValueToString(ExpandDataPathAndGet("@main.Input.FVN_VARTYPE." + index, "value", null, watch));
                    // A missing vartype returns an empty string. The watch is re-armed on the
                    // vartype read, so setting the vartype later raises VarDefinition.
                    if (vtype == null)
                    {
                        watch.PropertyDependencyChanged += watch_PropertyDependencyChanged;
                        return definition;
                    }
                    // combine keeps a vartype only if it is listed in streamVarTypes. Other types
                    // never appear in the text.
                    foreach (var a in MMOperatingSteps_Steps_Config_ViewModel.streamVarTypes)
                    {
                        // The listed names are unique, so at most one match sets combine.
                        if (a == vtype)
                        {
                            combine = vtype;
                        }

                    }
                    // With the prompts built by VAPromptInit, HideWhenLocked and
                    // ConvertToMixedCase are both false, so every non-empty value is shown as
                    // stored.
                    foreach (var p in MMOperatingSteps_Steps_Config_ViewModel.Prompts)
                    {
                        var vc = CxsConverter.ValueToString(ExpandDataPathAndGet("@main.Input." + p.Variable + "." + index, "value", null, watch));
                        // can_enter is read through the watch too, so a change to it also
                        // refreshes the label. A missing value counts as '0'.
                        var ce = CxsConverter.ValueToString(ExpandDataPathAndGet("@main.Input." + p.Variable + "." + index, "can_enter", null, watch));
                        if (ce == null) ce = "0";
                        if (!string.IsNullOrEmpty(vc))
                        {

                            if (!p.HideWhenLocked || ce == "1")
                            {
                                if (p.ConvertToMixedCase) vc = MMOperatingSteps_Steps_Config_ViewModel.StrConvMixCase(vc);
                                if (p.Variable == "FVN_VARIABLE")
                                {
                                    var hint = string.Empty;
                                    // Only these two exact variable names get a localized hint on
                                    // what 0 and 1 mean, and the hint becomes part of the label
                                    // text.
                                    if (vc == "CONTROL-MODE") hint = " (0 - " + Resources.PID_Automatic + ", 1 - " + Resources.PID_Manual + ")";
                                    if (vc == "FILTER") hint = " (0 - " + Resources.BatchOp_DisableFiltration + ", 1 - " + Resources.BatchOp_EnableFiltration + ")";
                                    vc = vc + hint;
                                }
                                definition = definition + vc + ".";
                                // Consumed once: after the first shown value, combine is emptied,
                                // so the var type appears at most once in the label.
                                if (!string.IsNullOrEmpty(combine))
                                {
                                    definition = definition + combine + ".";
                                    combine = "";
                                }
                            }
                        }
                    }
                    // Drops the single trailing separator. A row whose values are all empty yields
                    // an empty string.
                    if (definition.EndsWith(".")) definition = definition.Substring(0, definition.Length - 1);
                    // Subscribed only when some node was recorded, because an empty watch would
                    // never fire.
                    if (!watch.IsEmpty)
                    {
                        watch.PropertyDependencyChanged += watch_PropertyDependencyChanged;
                    }
                    return definition;
                }
            }
        }
        #endregion

        #region VariableTypes&Prompts
        /// <summary>
        /// Process-wide tables shared by every instance and both row types. VarTypes and Prompts
        /// are built only while null, so the first call that fills them decides their contents.
        /// </summary>
        public static List<VarType> VarTypes;
        public static List<PromptType> Prompts;
        /// <summary>
        /// Pairs an upper-case var type key with its mixed-case display name.
        /// </summary>
        public class VarType
        {
            public string UCase;
            public string MCase;
            public int[] PromptIndex;
        };
        public class PromptType
        {
            public string Text;
            public string Label;
            public string Variable;
            public bool HideWhenLocked;
            public bool ConvertToMixedCase;
        }
        /// <summary>
        /// Builds the prompt list once, and later calls return that same list. Its order is the
        /// order in which VarDefn joins the values.
        /// </summary>
        public static List<PromptType> VAPromptInit()
        {
            if (Prompts == null)
            {
                Prompts = new List<PromptType>();
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__Block, Label = Resources.MMCalcul_Input_Define_ViewModel__Block1, Variable = "FVN_BLOCK" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__Stream, Label = Resources.MMCalcul_Input_Define_ViewModel__Stream1, Variable = "FVN_STREAM" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__Variable, Label = Resources.MMCalcul_Input_Define_ViewModel__Variable1, Variable = "FVN_VARIABLE" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__Substream, Label = Resources.MMCalcul_Input_Define_ViewModel__Substream1, Variable = "FVN_SUBS" });

                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__Component, Label = Resources.MMCalcul_Input_Define_ViewModel__Component1, Variable = "FVN_COMPONEN" });

                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__ParaNo, Label = Resources.MMCalcul_Input_Define_ViewModel__ParaNo1, Variable = "FVN_PARAMNO" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__Attribute, Label = Resources.MMCalcul_Input_Define_ViewModel__Attribute1, Variable = "FVN_ATTRIB" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__ID1, Label = Resources.MMCalcul_Input_Define_ViewModel__ID11, Variable = "FVN_ID1" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__ID2, Label = Resources.MMCalcul_Input_Define_ViewModel__ID21, Variable = "FVN_ID2" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__ID3, Label = Resources.MMCalcul_Input_Define_ViewModel__ID31, Variable = "FVN_ID3" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__Element, Label = Resources.MMCalcul_Input_Define_ViewModel__Element1, Variable = "FVN_ELEM" });
                Prompts.Add(new PromptType { Text = Resources.MMCalcul_Input_Define_ViewModel__PropSet, Label = Resources.MMCalcul_Input_Define_ViewModel__PropSet1, Variable = "FVN_PROPSET" });
            }
            return Prompts;
        }

        public static void InitializeVaVar(CxvViewModel vm)
        {
            if (vm == null) return;
            VAPromptInit();
            VAVarTypeInit(CxsConverter.ValueToStringCollection(vm.ExpandDataPathAndGet("@main.Input.FVN_VARTYPE", "option_list")));
            // StreamVarList is rebuilt on every call, unlike the other two tables.
            StreamVarList();
        }
        /// <summary>
        /// Builds VarTypes once. With a non-empty option list, the table is narrowed to the known
        /// types found in it, in built-in order, followed by any unknown option with a name from
        /// StrConvMixCase. Example: options ['FOO-BAR', 'MASS-FLOW'] give Mass-Flow, then {FOO-BAR,
        /// Foo-Bar}. A null or empty list keeps the full built-in table.
        /// </summary>
        public static List<VarType> VAVarTypeInit(Collection<string> oplist)
        {
            if (VarTypes == null)
            {
                VarTypes = new List<VarType>();
                VarTypes.Add(new VarType { UCase = "BALANCE-VAR", MCase = "Balance-Var" });
                VarTypes.Add(new VarType { UCase = "BI-COR-EL", MCase = "Bi-Cor-El" });
                VarTypes.Add(new VarType { UCase = "BI-COR-VEC", MCase = "Bi-Cor-Vec" });
                VarTypes.Add(new VarType { UCase = "BI-PARAM", MCase = "Bi-Param" });
                VarTypes.Add(new VarType { UCase = "BLOCK-VAR", MCase = "Block-Var" });
                VarTypes.Add(new VarType { UCase = "BLOCK-VEC", MCase = "Block-Vec" });
                VarTypes.Add(new VarType { UCase = "BYPROD-VAR", MCase = "Byprod-Var" });
                VarTypes.Add(new VarType { UCase = "CAPITAL-VAR", MCase = "Capital-Var" });
                VarTypes.Add(new VarType { UCase = "CBLOCK-VAR", MCase = "Cblock-Var" });
                VarTypes.Add(new VarType { UCase = "CHEM-VAR", MCase = "Chem-Var" });
                VarTypes.Add(new VarType { UCase = "COMPATTR-VAR", MCase = "Compattr-Var" });
                VarTypes.Add(new VarType { UCase = "COMPATTR-VEC", MCase = "Compattr-Vec" });
                VarTypes.Add(new VarType { UCase = "CONFIG-VAR", MCase = "Config-Var" });
                VarTypes.Add(new VarType { UCase = "CONT-VAR", MCase = "Cont-Var" });
                // Display names here are not always the case-converted key: UTILITY-VAR maps to
                // Costing-Utility-Var, and SUBSATTR-VAR maps to PSD-Var.
                VarTypes.Add(new VarType { UCase = "UTILITY-VAR", MCase = "Costing-Utility-Var" });
                VarTypes.Add(new VarType { UCase = "GROUP-PARAM", MCase = "Group-Param" });
                VarTypes.Add(new VarType { UCase = "GROUP-BI-PAR", MCase = "Group-Bi-Param" });
                VarTypes.Add(new VarType { UCase = "GR-BI-COR-EL", MCase = "Group-Bi-Cor-El" });
                VarTypes.Add(new VarType { UCase = "HEAT-DUTY", MCase = "Heat-Duty" });
                VarTypes.Add(new VarType { UCase = "HEAT-TEMP", MCase = "Heat-Temp" });
                VarTypes.Add(new VarType { UCase = "HEAT-TEND", MCase = "Heat-T-End" });
                VarTypes.Add(new VarType { UCase = "LABOR-VAR", MCase = "Labor-Var" });
                VarTypes.Add(new VarType { UCase = "LOCAL-PARAM", MCase = "Local-Param" });
                VarTypes.Add(new VarType { UCase = "MASS-FLOW", MCase = "Mass-Flow" });
                VarTypes.Add(new VarType { UCase = "MASS-FRAC", MCase = "Mass-Frac" });
                VarTypes.Add(new VarType { UCase = "MEAS-VAR", MCase = "Meas-Var" });
                VarTypes.Add(new VarType { UCase = "MOLE-FLOW", MCase = "Mole-Flow" });
                VarTypes.Add(new VarType { UCase = "MOLE-FRAC", MCase = "Mole-Frac" });
                VarTypes.Add(new VarType { UCase = "NC-COR-EL", MCase = "NC-Cor-El" });
                VarTypes.Add(new VarType { UCase = "NC-COR-VEC", MCase = "NC-Cor-Vec" });
                VarTypes.Add(new VarType { UCase = "NC-PARAM", MCase = "NC-Param" });
                VarTypes.Add(new VarType { UCase = "OPER-COST-VA", MCase = "Oper-Cost-Var" });
                VarTypes.Add(new VarType { UCase = "PARAMETER", MCase = "Parameter" });
                VarTypes.Add(new VarType { UCase = "PRESR-VAR", MCase = "Presr-Var" });
                VarTypes.Add(new VarType { UCase = "PRODUCT-VAR", MCase = "Product-Var" });
                VarTypes.Add(new VarType { UCase = "PROFIT-VAR", MCase = "Profit-Var" });
                VarTypes.Add(new VarType { UCase = "SUBSATTR-VAR", MCase = "PSD-Var" });
                VarTypes.Add(new VarType { UCase = "SUBSATTR-VEC", MCase = "PSD-Vec" });
                VarTypes.Add(new VarType { UCase = "QVEC", MCase = "Q-Vec" });
                VarTypes.Add(new VarType { UCase = "RAW-MAT-VAR", MCase = "Raw-Mat-Var" });
                VarTypes.Add(new VarType { UCase = "REACT-VAR", MCase = "React-Var" });
                VarTypes.Add(new VarType { UCase = "SENSOR-VAR", MCase = "Sensor-Var" });
                VarTypes.Add(new VarType { UCase = "STARTUP-VAR", MCase = "Startup-Var" });
                VarTypes.Add(new VarType { UCase = "STDVOL-FLOW", MCase = "StdVol-Flow" });
                VarTypes.Add(new VarType { UCase = "STDVOL-FRAC", MCase = "StdVol-Frac" });
                VarTypes.Add(new VarType { UCase = "STREAM-COST", MCase = "Stream-Cost" });
                VarTypes.Add(new VarType { UCase = "STREAM-PROP", MCase = "Stream-Prop" });
                VarTypes.Add(new VarType { UCase = "STREAM-VAR", MCase = "Stream-Var" });
                VarTypes.Add(new VarType { UCase = "STREAM-VEC", MCase = "Stream-Vec" });
                VarTypes.Add(new VarType { UCase = "SUBSTRM-VEC", MCase = "Substrm-Vec" });
                VarTypes.Add(new VarType { UCase = "TVEC", MCase = "T-Vec" });
                VarTypes.Add(new VarType { UCase = "UNARY-COR-EL", MCase = "Unary-Cor-El" });
                VarTypes.Add(new VarType { UCase = "UNARY-PARAM", MCase = "Unary-Param" });
                VarTypes.Add(new VarType { UCase = "UNIT-VAR", MCase = "Unit-Var" });
                VarTypes.Add(new VarType { UCase = "UTILITY", MCase = "Utility-Var" });
                VarTypes.Add(new VarType { UCase = "UN-COR-VEC", MCase = "Un-Cor-Vec" });
                VarTypes.Add(new VarType { UCase = "WASTE-VAR", MCase = "Waste-Var" });
                VarTypes.Add(new VarType { UCase = "WORK-CAP-VAR", MCase = "Work-Cap-Var" });
                VarTypes.Add(new VarType { UCase = "WORK-POWER", MCase = "Work-Power" });

                List<VarType> newVarTypes = new List<VarType>();
                if (oplist != null && oplist.Count > 0)
                {
                    var oparray = new string[oplist.Count];
                    // newArray marks which options matched a known type; unmarked ones are
                    // appended later as new entries.
                    var newArray = new bool[oplist.Count];
                    for (int i = 0; i < oplist.Count; i++)
                    {
                        oparray[i] = oplist[i];
                        newArray[i] = false;
                    }

                    foreach (var v in VarTypes)
                    {
                        for (int i = 0; i < oparray.Length; i++)
                        {
                            // The comparison is exact and case-sensitive, so 'mass-flow' counts as
                            // an unknown type and gets its own entry.
                            if (oparray[i] == v.UCase)
                            {
                                newVarTypes.Add(v);
                                newArray[i] = true;
                                // Stops at the first matching option. A second copy of a
                                // duplicated option stays unmarked and is appended again as an
                                // unknown type.
                                break;
                            }
                        }
                    }

                    for (int i = 0; i < newArray.Length; i++)
                    {
                        if (!newArray[i])
                        {
                            newVarTypes.Add(new VarType { UCase = oparray[i], MCase = StrConvMixCase(oparray[i]) });
                        }
                    }

                    // The table is replaced only in the filtered case; otherwise the full list
                    // built above stays.
                    VarTypes = newVarTypes;
                }
            }
            return VarTypes;
        }

        /// <summary>
        /// Var types that VarDefn inserts into the label right after the first shown value.
        /// </summary>
        internal static List<string> streamVarTypes;
        /// <summary>
        /// Always allocates a new list, so any reference handed out earlier keeps the old one.
        /// </summary>
        internal static List<string> StreamVarList()
        {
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
        /// Mixed-cases a hyphenated name: each segment gets an upper-case first letter and a
        /// lower-case rest, and integers pass through unchanged. Examples: 'HEAT-TEND' gives
        /// 'Heat-Tend', 'x-y' gives 'X-Y', '12' gives '12'. Any exception, such as one from a null
        /// input, yields an empty string.
        /// </summary>
        public static string StrConvMixCase(string InpVal)
        {
            var cnvVal = "";
            try
            {
                int n;
                // int.TryParse with its default style accepts a sign and surrounding whitespace,
                // so '-5' is returned as is rather than split at the hyphen.
                bool isNumeric = int.TryParse(InpVal, out n);
                if (isNumeric)
                {
                    cnvVal = InpVal;
                    return cnvVal;
                }

                // Empty segments from doubled hyphens are kept, so 'A--B' stays 'A--B'.
                var arrVals = InpVal.Split('-');
                for (int i = 0; i < arrVals.Length; i++)
                {
                    if (arrVals[i].Length > 1)
                    {
                        // ToUpper and ToLower without arguments use the current culture.
                        arrVals[i] = arrVals[i].Substring(0, 1).ToUpper() + (arrVals[i].Substring(1)).ToLower();
                    }
                    else if (arrVals[i].Length > 0)
                    {
                        arrVals[i] = arrVals[i].ToUpper();
                    }
                }
                // Rejoins the segments with hyphens; the last segment is appended without one.
                for (int i = 0; i < arrVals.Length - 1; i++)
                {
                    cnvVal = cnvVal + arrVals[i] + "-";
                }
                cnvVal = cnvVal + arrVals[arrVals.Length - 1];

            }
            catch
            {

            }

            return cnvVal;
        }
        #endregion VariableTypes&Prompts




        #region OneGrid2_Grid_ItemTemplate
        public class StopCriterionGridData_ItemTemplate : MMViewModel
        {
            private readonly CxvPropertyWatch watch = new CxvPropertyWatch();

            public MMOperatingSteps_Steps_Config_ViewModel ParentVM
            {
                get { return Parent as MMOperatingSteps_Steps_Config_ViewModel; }
            }

            /// <summary>
            /// This match is case-sensitive under the current culture. There is no in-progress
            /// flag, so each create-new pick queues its own deferred finder run.
            /// </summary>
            protected override void OnSubPropertyDataChanging(SubPropertyDataChangingEventArgs args)
            {
                if (args.Property == VarName_var_Property.Metadata && string.Equals(args.NewValue as string, ParentVM.ItemCreateNew, StringComparison.CurrentCulture))
                {
                    CreateNewVariable();
                    args.Cancel = true;
                }
                base.OnSubPropertyDataChanging(args);
            }

            /// <summary>
            /// Uses the same snapshot, deferred finder and write-back as the operating-changes row,
            /// but with the stop-criterion dialog input and STOP_VALUE children.
            /// </summary>
            private void CreateNewVariable()
            {
                var oldList = new string[ParentVM._variableNameList.Count];
                ParentVM._variableNameList.CopyTo(oldList, 0);
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(
                    () =>
                    {
                        FindVariables(ExpandDataPath("@main.Input.SHOWDLG_OPERATINGCHANGES_STOPCRITERION"), true, false);
                        ParentVM.ResolvedCxsProvider.UpdateDataCache();
                        // The diff is taken against VariableNameList, which is built from the
                        // SET_VALUE options.
                        var newList = ParentVM._variableNameList.Where(p => !oldList.Contains(p)).ToList();
                        if (newList.Count > 0)
                        {
                            for (int i = 0; i < newList.Count; i++)
                            {
                                var stream = newList[i];
                                // The first name fills this row's own STOP_VALUE child; later
                                // names are appended at the current child count.
                                if (i == 0)
                                {
                                    // ref VariableData Path cannot be with "#" at the end.
                                    ExpandDataPathAndSet("@main.Input.STOP_VALUE.@id.@y", "id", stream);
                                }
                                else
                                {
                                    ParentVM.ResolvedCxsProvider.UpdateDataCache();
                                    // The cache is refreshed just before this read, so each
                                    // appended name lands one index after the previous one, with a
                                    // missing count taken as 0.
                                    int? lastIndex = CxsConverter.ValueToInt32(ParentVM.ExpandDataPathAndGet("@main.Input.STOP_VALUE.@id", "child_count"));
                                    if (!lastIndex.HasValue) lastIndex = 0;
                                    ParentVM.ExpandDataPathAndSet(string.Format("@main.Input.STOP_VALUE.@id.#{0}", lastIndex), "id", stream);
                                }
                            }
                            // Raised on the row; this row type has no cleanup override, so the
                            // notification is all that happens.
                            OnPropertyChanged("VariableNameList");
                        }
                    }));
            }

            /// <summary>
            /// Refreshes VarDefinition when any node recorded by VarDefn changes.
            /// </summary>
            private void watch_PropertyDependencyChanged(object sender, EventArgs e)
            {
                OnPropertyChanged("VarDefinition");
            }

            /// <summary>
            /// Enabled by STEPOPT3 under CC Nodes, and it allows new entries, unlike the
            /// operating-changes name cell.
            /// </summary>
            public static readonly CxvPropertyDeclaration VarName_var_Property = CxvPropertyDeclaration.Register(
                                                                              "VarName_var",
                                                                              typeof(StopCriterionGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  IsEnabledCondition = new CxvLogicalTest
                                                                                  {
                                                                                      DataPath = "@main.CC Nodes.STEPOPT3.@id",
                                                                                  },
                                                                                  AllowNew = true,
                                                                                  DataPath = "@main.Input.STOP_VALUE.@id.@y",
                                                                                  ExposeAs = CxvVariableTypeCode.OPERSET_INPUT
                                                                              });

            #region VarName:var // VARIABLE
            public object VarName_var
            {
                get { return GetValue(VarName_var_Property); }
            }
            #endregion

            /// <summary>
            /// Shares the name cell's DataPath, so it edits the same STOP_VALUE child. It is
            /// enabled only once a name is set.
            /// </summary>
            public static readonly CxvPropertyDeclaration TriggerValue_var_Property = CxvPropertyDeclaration.Register(
                                                                              "TriggerValue_var",
                                                                              typeof(StopCriterionGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  IsEnabledCondition = new CxvLogicalTest
                                                                                  {
                                                                                      PropertyPath = "VarName_var.Value",
                                                                                      Operator = CxvLogicalOperator.IsNotEqual,
                                                                                      Value = string.Empty
                                                                                  },
                                                                                  DataPath = "@main.Input.STOP_VALUE.@id.@y",
                                                                              });

            #region TriggerValue:var
            public object TriggerValue_var
            {
                get { return GetValue(TriggerValue_var_Property); }
            }
            #endregion

            /// <summary>
            /// Units for the trigger value, taken from the STOP_UOM child with the same id.
            /// </summary>
            public static readonly CxvPropertyDeclaration TriggerValueUnits_var_Property = CxvPropertyDeclaration.Register(
                                                                              "TriggerValueUnits_var",
                                                                              typeof(StopCriterionGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  IsEnabledCondition = new CxvLogicalTest
                                                                                  {
                                                                                      PropertyPath = "VarName_var.Value",
                                                                                      Operator = CxvLogicalOperator.IsNotEqual,
                                                                                      Value = string.Empty
                                                                                  },
                                                                                  DataPath = "@main.Input.STOP_UOM.@id.@y",
                                                                                  ExposeAs = CxvVariableTypeCode.UNITS,
                                                                              });

            #region TriggerValueUnits:var
            public object TriggerValueUnits_var
            {
                get { return GetValue(TriggerValueUnits_var_Property); }
            }
            #endregion

            /// <summary>
            /// Approach direction, taken from the STOP_FROM child with the same id and enabled once
            /// a name is set.
            /// </summary>
            public static readonly CxvPropertyDeclaration ApproachFrom_var_Property = CxvPropertyDeclaration.Register(
                                                                              "ApproachFrom_var",
                                                                              typeof(StopCriterionGridData_ItemTemplate),
                                                                              new CxvVariableProperty
                                                                              {
                                                                                  IsEnabledCondition = new CxvLogicalTest
                                                                                  {
                                                                                      PropertyPath = "VarName_var.Value",
                                                                                      Operator = CxvLogicalOperator.IsNotEqual,
                                                                                      Value = string.Empty
                                                                                  },
                                                                                  DataPath = "@main.Input.STOP_FROM.@id.@y",
                                                                              });

            #region ApproachFrom:var
            public object ApproachFrom_var
            {
                get { return GetValue(ApproachFrom_var_Property); }
            }
            #endregion

            /// <summary>
            /// Visible only for rows that have a name.
            /// </summary>
            public static readonly CxvPropertyDeclaration Delete_var_Property = CxvPropertyDeclaration.Register(
                                                                              "Delete_var",
                                                                              typeof(StopCriterionGridData_ItemTemplate),
                                                                              new CxvCmdButtonProperty
                                                                              {
                                                                                  IsVisibleCondition = new CxvLogicalTest
                                                                                  {
                                                                                      PropertyPath = "VarName_var.Value",
                                                                                      Operator = CxvLogicalOperator.IsNotEqual,
                                                                                      Value = string.Empty
                                                                                  },
                                                                              });

            #region Delete:var
            public object Delete_var
            {
                get { return GetValue(Delete_var_Property); }
            }
            #endregion

            #region VarDefinition:Value
            /// <summary>
            /// Property [Combination of Variables with property 'Prompt']
            /// </summary>
            public object VarDefinition
            {
                get
                {
                    // Also marked as calculated, unlike the operating-changes version.
                    return new CxvManualVariableData
                    {
                        IsReadOnly = true,
                        Value = VarDefn,
                        IsCalculated = true
                    };
                }
            }
            #endregion


            /// <summary>
            /// Follows the same label steps as the operating-changes VarDefn. Rows without an id,
            /// or with a placeholder id, get a single space instead of null.
            /// </summary>
            public string VarDefn
            {
                get
                {
                    var definition = "";
                    var combine = "";
                    var index = CxsConverter.ValueToString(ResolveParameter("y"));
                    if (string.IsNullOrEmpty(index) || index.StartsWith("#"))
                    {
                        return " ";
                    }
                    watch.PropertyDependencyChanged -= watch_PropertyDependencyChanged;
                    watch.Clear();
                    var vtype = CxsConverter.ValueToString(ExpandDataPathAndGet("@main.Input.FVN_VARTYPE." + index, "value", null, watch));
                    // With no var type, the still-empty label is returned and the watch re-armed,
                    // so a later var type refreshes it.
                    if (vtype == null)
                    {
                        watch.PropertyDependencyChanged += watch_PropertyDependencyChanged;
                        return definition;
                    }
                    foreach (var a in MMOperatingSteps_Steps_Config_ViewModel.streamVarTypes)
                    {
                        if (a == vtype)
                        {
                            combine = vtype;
                        }

                    }
                    foreach (var p in MMOperatingSteps_Steps_Config_ViewModel.Prompts)
                    {
                        // Value and can_enter are both recorded in the watch, so a change to
                        // either rebuilds the label.
                        var vc = CxsConverter.ValueToString(ExpandDataPathAndGet("@main.Input." + p.Variable + "." + index, "value", null, watch));
                        var ce = CxsConverter.ValueToString(ExpandDataPathAndGet("@main.Input." + p.Variable + "." + index, "can_enter", null, watch));
                        if (ce == null) ce = "0";
                        if (!string.IsNullOrEmpty(vc))
                        {

                            if (!p.HideWhenLocked || ce == "1")
                            {
                                if (p.ConvertToMixedCase) vc = MMOperatingSteps_Steps_Config_ViewModel.StrConvMixCase(vc);
                                if (p.Variable == "FVN_VARIABLE")
                                {
                                    var hint = string.Empty;
                                    if (vc == "CONTROL-MODE") hint = " (0 - " + Resources.PID_Automatic + ", 1 - " + Resources.PID_Manual + ")";
                                    if (vc == "FILTER") hint = " (0 - " + Resources.BatchOp_DisableFiltration + ", 1 - " + Resources.BatchOp_EnableFiltration + ")";
                                    vc = vc + hint;
                                }
                                definition = definition + vc + ".";
                                // The var type is emitted once, after the first shown value, and
                                // then cleared.
                                if (!string.IsNullOrEmpty(combine))
                                {
                                    definition = definition + combine + ".";
                                    combine = "";
                                }
                            }
                        }
                    }
                    // Trims the single trailing separator.
                    if (definition.EndsWith(".")) definition = definition.Substring(0, definition.Length - 1);
                    if (!watch.IsEmpty)
                    {
                        watch.PropertyDependencyChanged += watch_PropertyDependencyChanged;
                    }
                    return definition;
                }
            }
        }
        #endregion

        #region OneGrid3.MultiMapProperty
        public static readonly CxvPropertyDeclaration OperatingChangesGridData_Property = CxvPropertyDeclaration.Register(
                                                                      "OperatingChangesGridData",
                                                                      typeof(MMOperatingSteps_Steps_Config_ViewModel),
                                                                      new CxvVectorProperty
                                                                      {
                                                                          IndexBasis = new CxvChildCountIndexBasis
                                                                          {
                                                                              Name = "y",
                                                                              DataPath = "@main.Input.SET_VALUE.@id",
                                                                              UseChildId = true,
                                                                              ProxyRow = true
                                                                          },
                                                                          ItemType = typeof(OperatingChangesGridData_ItemTemplate),
                                                                          
                                                                      });

        #region OperatingChangesGridData:value
        /// <summary>
        /// OperatingChangesGridData is a Vector,        
        /// IndexList basis is IndexList name andFilter Options will depend on other "@main.Input.SET_VALUE.@id" existance, CollapsibleGrid with Devtype Grid
        /// Delete is releated command property
        /// </summary>
        public object OperatingChangesGridData
        {
            get { return GetValue(OperatingChangesGridData_Property); }

        }
        #endregion
        #endregion


        #region def. - MMOptionGroup1_MultiMap
        /// <summary>
        /// Maps three choices onto the single STOP_OPTION node: picking one writes DURATION,
        /// STOP-TIME or VARIABLE there.
        /// </summary>
        public static readonly CxvPropertyDeclaration MMOptionGroup1_MultiMap_Property = CxvPropertyDeclaration.Register(
                                                                      "MMOptionGroup1_MultiMap",
                                                                      typeof(MMOperatingSteps_Steps_Config_ViewModel),
                                                                      new CxvMultiMapProperty
                                                                      {
                                                                          Variables =
                                                                          {
                                                                              new CxvMultiMapVariable
                                                                              {
                                                                                  Name = "MMOptionGroup1_var1",
                                                                                  DataPath = "@main.Input.STOP_OPTION.@id"
                                                                              },
                                                                          },
                                                                          Options =
                                                                          {
                                                                              new CxvMultiMapOption
                                                                              {
                                                                                  Display = ApwnResources.MMOperatingSteps_Steps_Config_Duration,
                                                                                  Value = "MMOptionGroup1_MultiMapOption_1",
                                                                                  Values =
                                                                                  {
                                                                                      new CxvMultiMapValue
                                                                                      {
                                                                                          Variable = "MMOptionGroup1_var1",
                                                                                          // Duration
                                                                                          Value = "DURATION"
                                                                                      },
                                                                                  },
                                                                              },
                                                                              new CxvMultiMapOption
                                                                              {
                                                                                  Display = ApwnResources.MMOperatingSteps_Steps_Config_StopTime,
                                                                                  Value = "MMOptionGroup1_MultiMapOption_2",
                                                                                  Values =
                                                                                  {
                                                                                      new CxvMultiMapValue
                                                                                      {
                                                                                          Variable = "MMOptionGroup1_var1",
                                                                                          // StopTime
                                                                                          Value = "STOP-TIME"
                                                                                      },
                                                                                  },
                                                                              },
                                                                              new CxvMultiMapOption
                                                                              {
                                                                                  Display = ApwnResources.MMOperatingSteps_Steps_Config_ProcessVariable,
                                                                                  Value = "MMOptionGroup1_MultiMapOption_3",
                                                                                  Values =
                                                                                  {
                                                                                      new CxvMultiMapValue
                                                                                      {
                                                                                          Variable = "MMOptionGroup1_var1",
                                                                                          // Variable
                                                                                          Value = "VARIABLE"
                                                                                      },
                                                                                  },
                                                                              },
                                                                          },
                                                                      });

        #region MMOptionGroup1_MultiMap:value
        public object MMOptionGroup1_MultiMap
        {
            get { return GetValue(MMOptionGroup1_MultiMap_Property); }

        }
        #endregion
        #endregion

        #region def. - cmdFindStopCriterionVariables_var1
        /// <summary>
        /// Find button for stop criteria, enabled by the same STEPOPT3 node as the stop grid and
        /// MaxDuration_var.
        /// </summary>
        public static readonly CxvPropertyDeclaration cmdFindStopCriterionVariables_var1_Property = CxvPropertyDeclaration.Register(
                                                                      "cmdFindStopCriterionVariables_var1",
                                                                      typeof(MMOperatingSteps_Steps_Config_ViewModel),
                                                                      new CxvCmdButtonProperty
                                                                      {
                                                                          IsEnabledCondition = new CxvLogicalTest
                                                                          {
                                                                              DataPath = "@main.CC Nodes.STEPOPT3.@id",
                                                                          },
                                                                      });

        #region cmdFindStopCriterionVariables_var1:value
        public object cmdFindStopCriterionVariables_var1
        {
            get { return GetValue(cmdFindStopCriterionVariables_var1_Property); }

        }
        #endregion
        #endregion

        #region Find Stop Criterion 按钮
        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        private ICommand _findStopCriterionVariablesCommand;
        public ICommand FindStopCriterionVariablesCommand
        {
            get
            {
                if (_findStopCriterionVariablesCommand == null)
                {
                    _findStopCriterionVariablesCommand = new CxvDelegateCommand<object>(FindStopCriterionVariables_CommandExecute);
                }
                return _findStopCriterionVariablesCommand;
            }
        }
        /// <summary>
        /// Stop-criterion counterpart of FindVariables_CommandExecute: new names are numbered from
        /// oldList.Length under STOP_VALUE. oldList comes from VariableNameList, so its length is
        /// the SET_VALUE option count plus one for the create-new entry.
        /// </summary>
        private void FindStopCriterionVariables_CommandExecute(object parameter)
        {
            var oldList = new string[_variableNameList.Count];
            _variableNameList.CopyTo(oldList, 0);
            FindVariables(ExpandDataPath("@main.Input.SHOWDLG_OPERATINGCHANGES_STOPCRITERION"), true, false);
            // Refreshed after the dialog so the diff reads the list as it stands once the finder's
            // results are in.
            ResolvedCxsProvider.UpdateDataCache();

            var newList = _variableNameList.Where(p => !oldList.Contains(p)).ToList();
            for (var i = 0; i < newList.Count; i++)
            {
                ExpandDataPathAndSet(string.Format("@main.Input.STOP_VALUE.@id.#{0}", oldList.Length + i), "id", newList[i]);
            }
        }
        #endregion def. - cmd

        #region def. - Duration_var1
        /// <summary>
        /// Duration field on OPER_TIME, enabled by STEPOPT1.
        /// </summary>
        public static readonly CxvPropertyDeclaration Duration_var_Property = CxvPropertyDeclaration.Register(
                                                                      "Duration_var",
                                                                      typeof(MMOperatingSteps_Steps_Config_ViewModel),
                                                                      new CxvVariableProperty
                                                                      {
                                                                          IsEnabledCondition = new CxvLogicalTest
                                                                          {
                                                                              DataPath = "@main.CC Nodes.STEPOPT1.@id",
                                                                          },
                                                                          DataPath = "@main.Input.OPER_TIME.@id",
                                                                      });

        #region Duration_var:UIMultiStateText,InlineEditingSupport
        public object Duration_var
        {
            get { return GetValue(Duration_var_Property); }

        }
        #endregion
        #endregion

        #region def. - Stoptime_var
        /// <summary>
        /// Stop-time field on OPER_STPTIM, enabled by STEPOPT2.
        /// </summary>
        public static readonly CxvPropertyDeclaration Stoptime_var_Property = CxvPropertyDeclaration.Register(
                                                                      "Stoptime_var",
                                                                      typeof(MMOperatingSteps_Steps_Config_ViewModel),
                                                                      new CxvVariableProperty
                                                                      {
                                                                          IsEnabledCondition = new CxvLogicalTest
                                                                          {
                                                                              DataPath = "@main.CC Nodes.STEPOPT2.@id",
                                                                          },
                                                                          DataPath = "@main.Input.OPER_STPTIM.@id",
                                                                      });

        #region Stoptime_var:UIMultiStateText,InlineEditingSupport
        public object Stoptime_var
        {
            get { return GetValue(Stoptime_var_Property); }

        }
        #endregion
        #endregion


        #region def. - MaxDuration_var
        /// <summary>
        /// Maximum-duration field on OPER_MAXTIM, enabled by STEPOPT3 like the stop grid.
        /// </summary>
        public static readonly CxvPropertyDeclaration MaxDuration_var_Property = CxvPropertyDeclaration.Register(
                                                                      "MaxDuration_var",
                                                                      typeof(MMOperatingSteps_Steps_Config_ViewModel),
                                                                      new CxvVariableProperty
                                                                      {
                                                                          IsEnabledCondition = new CxvLogicalTest
                                                                          {
                                                                              DataPath = "@main.CC Nodes.STEPOPT3.@id",
                                                                          },
                                                                          DataPath = "@main.Input.OPER_MAXTIM.@id",
                                                                      });

        #region MaxDuration_var:UIMultiStateText,InlineEditingSupport
        public object MaxDuration_var
        {
            get { return GetValue(MaxDuration_var_Property); }

        }
        #endregion
        #endregion

        #region def. - UnitProceduresCxsPath
        /// <summary>
        /// Empty until the main-path watch first fires and the handler stores a path.
        /// </summary>
        private string _unitProceduresCxsPath;

        public string UnitProceduresCxsPath
        {
            get
            {
                // Falls back to a fresh expansion of @main while no value is stored, so readers
                // get a path before the watch has fired.
                return string.IsNullOrEmpty(_unitProceduresCxsPath) ? ExpandDataPath("@main") : _unitProceduresCxsPath;
            }
            set
            {
                _unitProceduresCxsPath = value;
                OnPropertyChanged("UnitProceduresCxsPath");
            }
        }

        #endregion def. - UnitProceduresCxsPath

        #region def. - StopCriterionGridData
        /// <summary>
        /// Stop-criterion vector over the STOP_VALUE children, with rows of type
        /// StopCriterionGridData_ItemTemplate. The whole grid is disabled unless STEPOPT3 is on.
        /// </summary>
        public static readonly CxvPropertyDeclaration StopCriterionGridData_Property = CxvPropertyDeclaration.Register(
                                                                      "StopCriterionGridData",
                                                                      typeof(MMOperatingSteps_Steps_Config_ViewModel),
                                                                      new CxvVectorProperty
                                                                      {
                                                                          IndexBasis = new CxvChildCountIndexBasis
                                                                          {
                                                                              Name = "y",
                                                                              DataPath = "@main.Input.STOP_VALUE.@id",
                                                                              UseChildId = true,
                                                                              ProxyRow = true,
                                                                          },
                                                                          IsEnabledCondition = new CxvLogicalTest
                                                                          {
                                                                              DataPath = "@main.CC Nodes.STEPOPT3.@id",
                                                                          },
                                                                          ItemType = typeof(StopCriterionGridData_ItemTemplate),
                                                                      });

        #region StopCriterionGridData:value
        /// <summary>
        /// StopCriterionGridData is a Vector,        
        /// IndexList basis is IndexList name andFilter Options will depend on other "@main.Input.STOP_VALUE.@id" existance, CollapsibleGrid with Devtype Grid
        /// Delete is releated command property
        /// </summary>
        public object StopCriterionGridData
        {
            get { return GetValue(StopCriterionGridData_Property); }

        }
        #endregion
        #endregion

        #region def. - cmdDeleteVary_Command
        /// <summary>
        /// Created on first access and reused.
        /// </summary>
        private ICommand _cmdDeleteVary_Command;
        /// <summary>
        /// Gets the command for selecting collapsible grid row delete by index
        /// </summary>
        public ICommand cmdDeleteVary_Command
        {
            get
            {
                if (_cmdDeleteVary_Command == null)
                {
                    _cmdDeleteVary_Command = new DelegateCommand<object>(_cmdDeleteVary_Command_Execute, _cmdDeleteVary_Command_CanExecute);
                }
                return _cmdDeleteVary_Command;
            }
        }

        /// <summary>
        /// Invoked when the command for selecting collapsible grid row delete by index gets executed
        /// </summary>
        /// <param name="args"></param>
        private void _cmdDeleteVary_Command_Execute(object args)
        {
            // A null argument is ignored. Otherwise its string form names the single STOP_VALUE
            // child to remove.
            if (args != null)
            {
                string strArgVal = CxsConverter.ValueToString(args);
                DeleteChildren(ExpandDataPath("@main.Input.STOP_VALUE.@id"), new Collection<string> { strArgVal }, false);
            }
        }

        /// <summary>
        /// This checks if the command Can Execute.
        /// </summary>
        /// <returns>Returns True always since command must be invoked to delete row by index</returns>
        private bool _cmdDeleteVary_Command_CanExecute(object parameter)
        {
            return true;
        }
        #endregion def. - cmdDeleteVary_Command

        #region def. - SelectedVaryRowIndexes
        /// <summary>
        /// Plain storage for the stop grid's selection; setting it raises no change notification.
        /// </summary>
        private ObservableCollection<int> _SelectedVaryRowIndexes;

        /// <summary>
        /// Gets or sets the SelectedVaryRowIndexes, which holds the selected rows indexes in a collection.
        /// </summary>
        public ObservableCollection<int> SelectedVaryRowIndexes
        {
            get { return _SelectedVaryRowIndexes; }
            set { _SelectedVaryRowIndexes = value; }
        }
        #endregion def. - SelectedVaryRowIndexes

    }
}
