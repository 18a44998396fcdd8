/*
 * Builds a step-and-operation tree from a case data model and draws it as a time-scaled bar chart
 * beside a tree view. AnalysisDataPath runs when DataPath is set after layout, or when the control
 * loads. It trims the path to its "Unit Procedures" prefix, reads the active steps and their
 * operations through a view model resolved from the Unity container of the nearest
 * IUnityContainerHost ancestor, and assigns the result to ItemsSourceData. That setter calls
 * InitializeGrid, which first runs CalculateWidth over the rows and then builds one inner Grid per
 * step with CreateGrid and DrawElementForTreeNode. A CxvPropertyWatch collects the watched reads
 * and re-runs AnalysisDataPath when they change. Mouse handlers rebuild tooltips from the same
 * model paths, and a click asks MMViewModel to navigate to the operation.
 */
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.Localization;
using BelneLia.LanroVex.MMControls;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Control
{
    /// <summary>
    /// Unit Procedures Diagram control
    /// </summary>
    public partial class UnitProceduresDiagram : UserControl
    {
        /// <summary>
        /// Watch handed to the model reads in AnalysisDataPath. While it holds entries, its
        /// PropertyDependencyChanged event is wired to re-run that method. It is cleared and reused
        /// between runs, and it is set to null when a run leaves it empty, so the next run creates
        /// a new one.
        /// </summary>
        private CxvPropertyWatch varOptDependencies;

        /// <summary>
        /// Visual tree unity container DP
        /// </summary>
        public static readonly DependencyProperty VisualTreeUnityContainerProperty = DependencyProperty.Register(
            "VisualTreeUnityContainer",
            typeof(IUnityContainer),
            typeof(UnitProceduresDiagram),
            new FrameworkPropertyMetadata(OnVisualTreeUnityContainerPropertyChanged)
        );

        /// <summary>
        /// Visual tree view model DP
        /// </summary>
        public static readonly DependencyProperty VisualTreeViewModelProperty = DependencyProperty.Register(
            "VisualTreeViewModel",
            typeof(CxvViewModel),
            typeof(UnitProceduresDiagram),
            new FrameworkPropertyMetadata(OnVisualTreeViewModelPropertyChanged)
        );

        /// <summary>
        /// Data path DP
        /// </summary>
        public static readonly DependencyProperty DataPathProperty = DependencyProperty.Register(
            "DataPath",
            typeof(String),
            typeof(UnitProceduresDiagram),
            new FrameworkPropertyMetadata(OnDataPathPropertyChanged)
        );

        /// <summary>
        /// Remember expand state
        /// </summary>
        public static Dictionary<string, bool> DicNodeExpandState = new Dictionary<string, bool>();

        /// <summary>
        /// Cached delegate behind varOptDependencies_PropertyDependencyChangedHandler, so the -= at
        /// the start of AnalysisDataPath removes the same instance that the += at its end added.
        /// </summary>
        private EventHandler _varOptDependencies_PropertyDependencyChangedHandler;
        private EventHandler _varTooltipDependencies_PropertyDependencyChangedHandler;
        /// <summary>
        /// A bar is Multiple times this width, where Multiple is its hour value divided by minTime.
        /// Operations with no time, or a zero time, get exactly this width.
        /// </summary>
        private const double _unitWidth = 10.0;//operating unit width
        /// <summary>
        /// Stored as Multiple on VARIABLE operations by CalculateWidth. CreateGrid still gives
        /// these operations a fixed 18-wide column, checked before Multiple is looked at.
        /// </summary>
        private const double _variableMultiple = 1.8;
        /// <summary>
        /// Gap before a bar. CreateGrid gives most column pairs a margin column of this width, and
        /// CalculateWidth subtracts it from the available width once per scanned operation and once
        /// per start marker.
        /// </summary>
        private const double _marginWidth = 5;

        /// <summary>
        /// constructor
        /// </summary>
        public UnitProceduresDiagram()
        {
            InitializeComponent();

            //Find ancestors in the visual tree until it finds a UnityContainerPropertyDependencyObject
            //this contains MMDialogViewModel
            SetBinding(VisualTreeUnityContainerProperty, new Binding("UnityContainer")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(IUnityContainerHost), 1)
            });
            // Drawing waits for Loaded because, at construction, neither the ancestor container
            // nor a non-zero ActualWidth is available yet.
            this.Loaded += UnitProceduresDiagram_Loaded;
        }

        private void UnitProceduresDiagram_Loaded(Object sender, RoutedEventArgs e)
        {
            // FirstLoad does nothing while the ancestor binding has not produced a container;
            // AnalysisDataPath then tries to resolve the view model again itself.
            FirstLoad();
            // A DataPath bound before layout was not drawn then; it is drawn now that there is a width.
            OnDataPathChanged(null, DataPath);
        }
        /// <summary>
        /// Visual tree unity container
        /// </summary>
        public IUnityContainer VisualTreeUnityContainer
        {
            get { return (IUnityContainer)GetValue(VisualTreeUnityContainerProperty); }
            private set { SetValue(VisualTreeUnityContainerProperty, value); }
        }

        private static void OnVisualTreeUnityContainerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Visual tree view model
        /// </summary>
        public CxvViewModel VisualTreeViewModel
        {
            get { return (CxvViewModel)GetValue(VisualTreeViewModelProperty); }
            private set { SetValue(VisualTreeViewModelProperty, value); }
        }

        /// <summary>
        /// Called when the value of the VisualTreeViewModel property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        protected virtual void OnVisualTreeViewModelChanged(CxvViewModel oldValue, CxvViewModel newValue)
        {
            // A null arriving after a non-null view model is undone by writing the old value back.
            // That write fires this callback again with a null old value, so the branch does not
            // repeat.
            if (newValue == null && oldValue != null)
            {
                VisualTreeViewModel = oldValue;
            }
        }

        /// <summary>
        /// Forwards the static dependency-property callback to the virtual instance method, so a
        /// subclass can override the reaction.
        /// </summary>
        private static void OnVisualTreeViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UnitProceduresDiagram).OnVisualTreeViewModelChanged(
                (CxvViewModel)e.OldValue, (CxvViewModel)e.NewValue);
        }

        /// <summary>
        /// Data path
        /// </summary>
        public String DataPath
        {
            get { return (String)GetValue(DataPathProperty); }
            set { SetValue(DataPathProperty, value); }
        }

        /// <summary>
        /// DataPath cut just after "Unit Procedures". The model paths for steps, operations,
        /// tooltips and navigation below are all built on this value.
        /// </summary>
        private string _dataPath = string.Empty;
        /// <summary>
        /// Starts at 9999 and is reset to 9999 at the start of each analysis. It only drops when a
        /// positive hour value below it is found, so a 9999 left after analysis tells CreateGrid
        /// that no usable duration exists; a timed start marker then gets the plain unit width.
        /// </summary>
        private double? minTime = 9999;
        /// <summary>
        /// Recomputed on each right click of the tree view to enable menuExpandAll and
        /// menuUnExpandAll.
        /// </summary>
        private bool ItemCanCollapse { get; set; }
        private bool ItemCanExpand { get; set; }

        private static void OnDataPathPropertyChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            // A change raised on another type gives null here and is ignored.
            var diagram = d as UnitProceduresDiagram;
            if (diagram != null)
            {
                diagram.OnDataPathChanged(e.OldValue, e.NewValue);
            }
        }

        private void OnDataPathChanged(Object oldValue, Object newValue)
        {
            // Drawing needs a non-zero ActualWidth because CreateGrid divides column widths by it;
            // a value set before layout is drawn by the Loaded handler instead. A null DataPath
            // leaves the current diagram in place.
            if ((newValue != null) && (this.ActualWidth > 0))
            {
                AnalysisDataPath();
            }
    
        }

        /// <summary>
        /// Resolves CxvViewModel from the container bound in the constructor. If that binding has
        /// not resolved yet, nothing happens here and AnalysisDataPath resolves the view model
        /// later.
        /// </summary>
        private void FirstLoad()
        {
            //initialize visual tree view model
            if (VisualTreeUnityContainer != null)
            {
                VisualTreeViewModel = VisualTreeUnityContainer.Resolve<CxvViewModel>();
            }
        }

        /// <summary>
        /// Rebuilds the step list from the model and redraws it. Step names come from the child_ids
        /// of the trimmed path, and only steps whose ACTIVE input reads "YES" are kept. Each kept
        /// step gets its start option and one leaf child per operation, with stop option, time and
        /// unit. Early returns on a null DataPath or one without "Unit Procedures" leave the old
        /// diagram and a cleared, unsubscribed watch.
        /// </summary>
        private void AnalysisDataPath()
        {
            // Unsubscribing first means the handler is attached at most once, by the += at the end
            // of this method, however many times the watch triggers a rerun.
            if (varOptDependencies != null)
            {
                varOptDependencies.PropertyDependencyChanged -= varOptDependencies_PropertyDependencyChangedHandler;
            }

            if (varOptDependencies != null)
            {
                varOptDependencies.Clear();
            }
            else
            {
                varOptDependencies = new CxvPropertyWatch();
            }
            // Reset so durations from a previous path cannot shrink the scale of this one.
            minTime = 9999;
            IList<TreeNodeModel> xAxisList = new List<TreeNodeModel>();
            if (this.DataPath == null)
            {
                return;
            }
            // A path that does not contain "Unit Procedures" draws nothing new.
            int index = this.DataPath.IndexOf("Unit Procedures");
            if (index < 0)
            {
                return;
            }
            // Example: "A.B.Unit Procedures.S1.Input" gives index 4. Adding 15, the length of
            // "Unit Procedures", keeps "A.B.Unit Procedures" as _dataPath.
            _dataPath = DataPath.Substring(0, index + 15);

            // The ancestor binding set in the constructor may not have resolved, so it is set
            // again. That lets a later resolution fill the container.
            if (VisualTreeUnityContainer == null)
            {
                SetBinding(VisualTreeUnityContainerProperty, new Binding("UnityContainer")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(IUnityContainerHost), 1)
                });
            }
            //initialize visual tree view model
            if (VisualTreeViewModel == null)
            {
                VisualTreeViewModel = VisualTreeUnityContainer.Resolve<CxvViewModel>();
            }

            // Step names come from an unwatched BatchGet. The ExpandDataPathAndGet below hands the
            // same child_ids path to the watch, and its return value is not used.
            var startStepName = VisualTreeViewModel.ResolvedCxsProvider.Case.BatchGet(_dataPath, "child_ids");
            string[] strStepNameArray = CxsConverter.ValueToStringArray(startStepName);
            VisualTreeViewModel.ExpandDataPathAndGet(_dataPath, "child_ids", null, varOptDependencies);
            if (strStepNameArray != null)
            {
                foreach (var name in strStepNameArray)//operating step variable name
                {
                    // For _dataPath "X.Unit Procedures" and step "S1", this reads "X.Unit
                    // Procedures.S1.Input.ACTIVE". Steps that do not read "YES" are skipped and
                    // get no row.
                    var activeState = string.Format("{0}.{1}.Input.{2}", _dataPath, name, "ACTIVE");
                    var valueactiveState = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(activeState, "value",null,varOptDependencies));
                    if(!valueactiveState.Equals("YES"))
                    {
                        continue;
                    }

                    // Expand state is looked up by step name alone in the static
                    // DicNodeExpandState, so it is shared between diagram instances whose steps
                    // have the same names.
                    TreeNodeModel treeNodeModel = new TreeNodeModel();
                    treeNodeModel.Name = name;
                    //依据字典中的ExpandState，初始化treeNodeModel中的ExpandState
                    if (DicNodeExpandState.Keys.Contains(name))
                    {
                        treeNodeModel.IsExpanded = DicNodeExpandState[name];
                    }

                    var optTimePath = string.Format("{0}.{1}.Input.{2}", _dataPath, name, "START_OPTION");
                    string valueStartOption = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(optTimePath, "value", null,varOptDependencies));
                    // StartOption is kept for every step. CalculateWidth, CreateGrid and the
                    // drawing methods compare it with "TIME" to pick the start marker.
                    treeNodeModel.StartOption = valueStartOption;
                    if (valueStartOption.Equals("TIME")) //如果是定时开启
                    {
                        // A TIME start reads START_TIME three ways: converted to hr for layout,
                        // raw through BatchGet for the tooltip, and its uom for the unit shown
                        // with the raw value. For other start options these properties stay unset.
                        string timecolumn = string.Format("{0}.{1}.Input.{2}", _dataPath, name, "START_TIME");
                        treeNodeModel.StartOptionTime = CxsConverter.ValueToDouble(VisualTreeViewModel.ExpandDataPathAndGet(timecolumn, "value", "hr", varOptDependencies));
                        treeNodeModel.StartOptionRealTime = CxsConverter.ValueToDouble(VisualTreeViewModel.ResolvedCxsProvider.Case.BatchGet(timecolumn, "value"));
                        treeNodeModel.StartOptionTimeUnit = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(timecolumn, "uom",null,varOptDependencies));
                    }

                    // Operations live under "<step>.Subobjects.Operations". As with the step list,
                    // their names come from BatchGet, and the same path is then handed to the
                    // watch.
                    string operationPath = string.Format("{0}.{1}.Subobjects.Operations", _dataPath, name);
                    ////获取子操作集合
                    var operationName = VisualTreeViewModel.ResolvedCxsProvider.Case.BatchGet(operationPath, "child_ids");
                    Collection<string> strOperationArray = CxsConverter.ValueToStringCollection(operationName);
                    VisualTreeViewModel.ExpandDataPathAndGet(operationPath, "child_ids", null, varOptDependencies);
                    if (strOperationArray != null)
                    {
                        foreach (var item in strOperationArray)//step subobject variable name
                        {
                            string tooltip = string.Empty;

                            // The operation name appears twice in the path. For operationPath "P"
                            // and operation "OP1", the stop option path is
                            // "P.OP1.Input.STOP_OPTION.OP1". The other per-operation inputs below
                            // follow the same pattern.
                            var opt_typepath = string.Format("{0}.{1}.Input.STOP_OPTION.{1}", operationPath, item);
                            var valueOptType = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(opt_typepath, "value", null, varOptDependencies));
                            // Each operation becomes a leaf child of its step, whatever its stop
                            // option. An option outside the three cases below keeps a null time
                            // and is drawn with the unit width.
                            TreeNodeModel childTreeNodeModel = new TreeNodeModel() { Name = item, Parent = treeNodeModel, IsLeafNode = true, OptionType = valueOptType };
                            switch (valueOptType)
                            {
                                // DURATION and STOP-TIME differ only in the input read and the
                                // label. The hr-converted value feeds the layout and minTime,
                                // while the raw BatchGet value and the uom feed the tooltip.
                                case "DURATION":
                                    tooltip = string.Format("{0}.{1}.Input.OPER_TIME.{1}", operationPath, item);
                                    childTreeNodeModel.OperationTime = CxsConverter.ValueToDouble(VisualTreeViewModel.ExpandDataPathAndGet(tooltip, "value", "hr", varOptDependencies));
                                    childTreeNodeModel.OperationTimeUnit = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(tooltip, "uom", null, varOptDependencies));
                                    childTreeNodeModel.OperationRealUnitTime = CxsConverter.ValueToDouble(VisualTreeViewModel.ResolvedCxsProvider.Case.BatchGet(tooltip, "value"));
                                    // minTime is the shortest non-zero duration in hr over all
                                    // DURATION and STOP-TIME operations of all active steps. Every
                                    // bar width is a multiple of it.
                                    minTime = minTime > childTreeNodeModel.OperationTime && childTreeNodeModel.OperationTime > 0 ? childTreeNodeModel.OperationTime : minTime;
                                    childTreeNodeModel.OptionTypeDescription = ApwnResources.MMOperatingSteps_Steps_Config_Duration;
                                    break;
                                case "STOP-TIME":
                                    tooltip = string.Format("{0}.{1}.Input.OPER_STPTIM.{1}", operationPath, item);
                                    childTreeNodeModel.OperationTime = CxsConverter.ValueToDouble(VisualTreeViewModel.ExpandDataPathAndGet(tooltip, "value", "hr", varOptDependencies));
                                    childTreeNodeModel.OperationTimeUnit = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(tooltip, "uom", null, varOptDependencies));
                                    childTreeNodeModel.OperationRealUnitTime = CxsConverter.ValueToDouble(VisualTreeViewModel.ResolvedCxsProvider.Case.BatchGet(tooltip, "value"));
                                    minTime = minTime > childTreeNodeModel.OperationTime && childTreeNodeModel.OperationTime > 0 ? childTreeNodeModel.OperationTime : minTime;
                                    childTreeNodeModel.OptionTypeDescription = ApwnResources.MMOperatingSteps_Steps_Config_StopTime;
                                    break;
                                // VARIABLE reads OPER_MAXTIM without unit conversion and leaves
                                // minTime alone. Its drawn width does not scale with this time.
                                case "VARIABLE":
                                    tooltip = string.Format("{0}.{1}.Input.OPER_MAXTIM.{1}", operationPath, item);
                                    childTreeNodeModel.OperationTime = CxsConverter.ValueToDouble(VisualTreeViewModel.ExpandDataPathAndGet(tooltip, "value", null, varOptDependencies));
                                    childTreeNodeModel.OperationTimeUnit = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(tooltip, "uom", null, varOptDependencies));
                                    break;
                                default:
                                    break;
                            }
                            treeNodeModel.Children.Add(childTreeNodeModel);
                        }
                    }
                    // A step without operations is still added and later shows the empty label.
                    xAxisList.Add(treeNodeModel);
                }
            }
            // Assigning through the property setter runs InitializeGrid, so grid1 is redrawn here.
            // The tree view is given the same list.
            ItemsSourceData = xAxisList;
            treeView1.ItemsSource = xAxisList;
            // An empty watch has nothing to report, so it is dropped.
            if (!varOptDependencies.IsEmpty)
            {
                varOptDependencies.PropertyDependencyChanged += varOptDependencies_PropertyDependencyChangedHandler;
            }
            else
            {
                varOptDependencies = null;
            }
        }

        /// <summary>
        /// Lazily created handler that re-runs the whole analysis and redraw when the watch reports
        /// a change.
        /// </summary>
        private EventHandler varOptDependencies_PropertyDependencyChangedHandler
        {
            get
            {
                return _varOptDependencies_PropertyDependencyChangedHandler ?? (_varOptDependencies_PropertyDependencyChangedHandler = (d, e) =>
                {
                    AnalysisDataPath();
                });
            }
        }

        /// <summary>
        /// Sums, for each step row, the width its bars need (actualwidth) and the width left for
        /// them (actualwidthwithoutmargin). The left width starts from grid1.ActualWidth and loses
        /// fixed columns and margins. Both values are appended to the lists in row order. Rows
        /// needing more than is left set haveoverwidth, and the widest of them sets maxwidth and
        /// removeMarginWidth; fitting rows feed minwidth. Multiple is also stored on the nodes for
        /// CreateGrid.
        /// </summary>
        private void CalculateWidth(ref double maxwidth, ref double minwidth, ref double removeMarginWidth, 
            ref Boolean haveoverwidth, List<double> actualWidthList, List<double> removeMarginWidthList)
        {
            for (int i = 0; i < ItemsSourceData.Count; i++)
            {
                double actualwidth = 0;
                double actualwidthwithoutmargin = this.grid1.ActualWidth;

                if (ItemsSourceData[i].Children.Count > 0)
                {
                    foreach (TreeNodeModel currentnode in ItemsSourceData[i].Children)
                    {
                        if (currentnode.OperationTime == null || currentnode.OperationTime == 0)//if operation time is null,set operation width is _unitWidth  
                        {
                            actualwidth += _unitWidth;
                        }
                        else
                        {
                            // A timed, non-VARIABLE operation whose time is below minTime ends the
                            // scan of this step's operations. Later operations add neither width
                            // nor margin and keep their old Multiple. Since minTime is the
                            // smallest positive DURATION or STOP-TIME hour value, a negative time
                            // is what lands here.
                            if (currentnode.OptionType != "VARIABLE" && currentnode.OperationTime / minTime < 1)
                            {
                                break;
                            }
                            else if (currentnode.OptionType == "VARIABLE")// calculate variable operationwidth 
                            {
                                // VARIABLE operations add nothing to the bar sum. Their fixed
                                // 18-wide column is taken from the available width instead.
                                currentnode.Multiple = _variableMultiple;
                                actualwidthwithoutmargin -= 18;
                            }
                            else//calculate normal operationwidth
                            {
                                // Example: 2 hr with minTime 0.5 hr gives Multiple 4 and adds 40
                                // to the row.
                                currentnode.Multiple = (double)(currentnode.OperationTime / minTime);
                                actualwidth += currentnode.Multiple * _unitWidth;
                            }
                        }
                        // One margin is taken per scanned operation, whichever branch it took.
                        actualwidthwithoutmargin -= _marginWidth;
                    }

                    // A TIME start with a positive time adds a bar scaled like the operations,
                    // plus one margin; for example, 1 hr at minTime 0.5 adds 20. A non-TIME start
                    // takes its fixed 18 column and a margin from the available width. A TIME
                    // start at zero or below adds nothing, matching its Auto column in CreateGrid.
                    if (ItemsSourceData[i].StartOption.Equals("TIME"))
                    {
                        if (ItemsSourceData[i].StartOptionTime > 0)
                        {//if start option is Time , and Time != 0 , calcute step width
                            ItemsSourceData[i].Multiple = (double)(ItemsSourceData[i].StartOptionTime / minTime);
                            actualwidth += ItemsSourceData[i].Multiple * _unitWidth;
                            actualwidthwithoutmargin -= _marginWidth;
                        }
                    }
                    else
                    {
                        actualwidthwithoutmargin -= 18 + _marginWidth;
                    }
                }

                // Both lists are indexed by row, matching i in CreateGrid.
                actualWidthList.Add(actualwidth);
                removeMarginWidthList.Add(actualwidthwithoutmargin);

                // Example: a grid width of 300 with two 2 hr operations and a 1 hr timed start at
                // minTime 0.5 needs 40 + 40 + 20 = 100 and has 300 - 5 - 5 - 5 = 285 left. The row
                // fits, and 285 becomes minwidth if it is smaller.
                if (actualwidth > actualwidthwithoutmargin)//if overwidth 
                {
                    haveoverwidth = true;
                    if (maxwidth < actualwidth)
                    {
                        maxwidth = actualwidth;
                        removeMarginWidth = actualwidthwithoutmargin;//remove margin width
                    }
                }
                else
                {
                    // Zero marks minwidth as unset, so the first fitting row sets it.
                    if (minwidth == 0)
                    {
                        minwidth = actualwidthwithoutmargin;
                    }
                    if (minwidth > actualwidthwithoutmargin)//if not overwidth
                    {
                        minwidth = actualwidthwithoutmargin;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the inner Grid for step row i. A step with operations gets Count + 2 pairs of
        /// columns (margin, bar): pair 0 for the start marker, one pair per operation, and a last
        /// filler pair, plus one Auto row per pair. A step without operations gets only the empty
        /// label. Bar columns use star widths, so only their ratios matter, and fixed 18 columns
        /// hold a non-TIME start and VARIABLE operations.
        /// </summary>
        private Grid CreateGrid(double maxwidth, double minwidth, double removeMarginWidth, 
            Boolean haveoverwidth, TreeNodeModel node, int i, List<double> actualWidthList, 
            List<double> removeMarginWidthList)
        {
            //使用Grid组件
            Grid nodeGrid = new Grid();
            Grid.SetRow(nodeGrid, i);
            if (node.Children.Count > 0)
            {
                if (!haveoverwidth)
                {
                    int columnIndex = 0;
                    // The loop runs Count + 2 times. For example, two operations give columns 0-1
                    // for the start, 2-5 for the operations and 6-7 for the filler. This is why
                    // DrawElementForTreeNode places its first operation at column 3.
                    for (; columnIndex <= node.Children.Count + 1; columnIndex++)
                    {
                        ColumnDefinition marginColumnDef = new ColumnDefinition();
                        ColumnDefinition unitWidthColDef = new ColumnDefinition();
                        marginColumnDef.Width = new GridLength(_marginWidth);
  
                        if (columnIndex == 0)
                        {
                            if (node.StartOption.Equals("TIME"))
                            {
                                if (node.StartOptionTime > 0)
                                {
                                    // Dividing by ActualWidth only scales the star values; the
                                    // ratios stay at 10 per unit of Multiple. A minTime still at
                                    // 9999 means no usable duration was found, so the start bar
                                    // gets the plain unit width.
                                    if (minTime == 9999)
                                    {
                                        unitWidthColDef.Width = new GridLength(_unitWidth / this.ActualWidth, GridUnitType.Star);
                                    }
                                    else
                                    {
                                        unitWidthColDef.Width = new GridLength((node.Multiple * _unitWidth) / this.ActualWidth, GridUnitType.Star);
                                    }
                                }
                                else
                                {
                                    // A TIME start with no positive time collapses both its
                                    // columns to Auto, so they take only the space their content
                                    // asks for.
                                    unitWidthColDef.Width = GridLength.Auto;
                                    marginColumnDef.Width = GridLength.Auto;
                                }
                            }
                            else
                            {
                                unitWidthColDef.Width = new GridLength(18);
                            }
                        }
                        else if (0 < columnIndex && columnIndex < node.Children.Count + 1)
                        {
                            // VARIABLE operations get a fixed 18. Other operations take Multiple
                            // unit widths, or one unit width when Multiple is 0, which is how
                            // CalculateWidth counted zero-time operations.
                            if (node.Children[columnIndex - 1].OptionType == "VARIABLE")
                            {
                                unitWidthColDef.Width = new GridLength(18);
                            }
                            else if (node.Children[columnIndex - 1].Multiple != 0)
                            {
                                unitWidthColDef.Width = new GridLength((node.Children[columnIndex - 1].Multiple * _unitWidth) / this.ActualWidth, GridUnitType.Star);
                            }
                            else
                            {
                                unitWidthColDef.Width = new GridLength(_unitWidth / this.ActualWidth, GridUnitType.Star);
                            }
                        }
                        else
                        {
                            // The filler takes what the row does not use. Example: with
                            // ActualWidth 300, a row width of 100 and two operations (columnIndex
                            // 3), the filler gets (300 - 100 - 15) / 300 = 185/300 star.
                            unitWidthColDef.Width = new GridLength((this.ActualWidth - actualWidthList[i] - _marginWidth * columnIndex) / this.ActualWidth, GridUnitType.Star);
                        }
                        nodeGrid.ColumnDefinitions.Add(marginColumnDef);
                        nodeGrid.ColumnDefinitions.Add(unitWidthColDef);
                        RowDefinition rowDef = new RowDefinition();
                        rowDef.Height = GridLength.Auto;
                        nodeGrid.RowDefinitions.Add(rowDef);
                    }
                }
                else                       //如果有超宽情况,去除左右浅色边距实际宽度占比
                {                          //分母：最大超宽的时候宽度 - 各节点左右边距 -segment节点间margin总和
                    // In the over-width branch, each star value is the raw width times
                    // removeMarginWidth / maxwidth², a factor common to all of them, so again only
                    // the raw widths matter. calculateWidth starts at maxwidth and loses each
                    // bar's raw width, so the filler ends up as the gap between this row and the
                    // widest one.
                    double calculateWidth = maxwidth; 
                    for (int columnIndex = 0; columnIndex <= node.Children.Count + 1; columnIndex++)
                    {
                        ColumnDefinition marginColumnDef = new ColumnDefinition();
                        ColumnDefinition unitWidthColDef = new ColumnDefinition();
                        marginColumnDef.Width = new GridLength(_marginWidth);
                        if (columnIndex == 0)
                        {
                            if (node.StartOption.Equals("TIME"))
                            {
                                if (node.StartOptionTime > 0)
                                {
                                    double actualwidth = node.Multiple * _unitWidth * (removeMarginWidth / maxwidth);
                                    unitWidthColDef.Width = new GridLength(actualwidth / maxwidth, GridUnitType.Star);
                                    calculateWidth -= node.Multiple * _unitWidth;
                                }
                                else
                                {
                                    unitWidthColDef.Width = GridLength.Auto;
                                    marginColumnDef.Width = GridLength.Auto;
                                }
                            }
                            else
                            {
                                unitWidthColDef.Width = new GridLength(18);
                            }
                        }
                        else if (0 < columnIndex && columnIndex < node.Children.Count + 1)
                        {
                            if (node.Children[columnIndex - 1].OptionType == "VARIABLE")
                            {
                                unitWidthColDef.Width = new GridLength(18);
                            }
                            else if (node.Children[columnIndex - 1].Multiple != 0)
                            {
                                double actualwidth = node.Children[columnIndex - 1].Multiple * _unitWidth * (removeMarginWidth / maxwidth);
                                unitWidthColDef.Width = new GridLength(actualwidth / maxwidth, GridUnitType.Star);
                                calculateWidth -= node.Children[columnIndex - 1].Multiple * _unitWidth;
                            }
                            else
                            {
                                double actualwidth = _unitWidth * (removeMarginWidth / maxwidth);
                                unitWidthColDef.Width = new GridLength(actualwidth / maxwidth, GridUnitType.Star);
                                calculateWidth -= _unitWidth;
                            }
                        }
                        else
                        {
                            // The margins come off only when they fit. For the row that set
                            // maxwidth, the bars normally use up calculateWidth and leave a zero
                            // filler. A shorter row, such as 120 against 400 with two operations,
                            // keeps 400 - 120 - 15 = 265. A negative remainder gets an Auto
                            // column.
                            if (calculateWidth > _marginWidth * (node.Children.Count + 1))
                            {
                                calculateWidth -= _marginWidth * (node.Children.Count + 1);
                            }
                            if (calculateWidth < 0)
                            {
                                unitWidthColDef.Width = GridLength.Auto;
                            }
                            else
                            {
                                unitWidthColDef.Width = new GridLength((calculateWidth * (removeMarginWidth / maxwidth)) / maxwidth, GridUnitType.Star);
                            }
                        }
                        nodeGrid.ColumnDefinitions.Add(marginColumnDef);
                        nodeGrid.ColumnDefinitions.Add(unitWidthColDef);
                        RowDefinition rowDef = new RowDefinition();
                        rowDef.Height = GridLength.Auto;
                        nodeGrid.RowDefinitions.Add(rowDef);
                    }
                }
                // Shapes are drawn only for steps that have operations.
                DrawElementForTreeNode(node, nodeGrid);
            }
            else                //如果该子节点没有Operation，创建一个label
            {
                // Steps without operations show a single label in row 0 instead of bars.
                Label emptylabel = new Label();
                emptylabel.Content = ApwDlgRes.Unit_Procedures_Diagram_Empty;
                emptylabel.Height = 15;
                emptylabel.Margin = new Thickness(0, 5, 0, 11);
                Grid.SetRow(emptylabel, 0);
                nodeGrid.Children.Add(emptylabel);
            }
            return nodeGrid;
        }
        /// <summary>
        /// Adds the start marker. A positive TIME start gets a rectangle with a formatted
        /// start-time tooltip. Other start options get a prism whose tooltip is built on hover. A
        /// TIME start at zero or below gets an empty FrameworkElement.
        /// </summary>
        private void DrawStartTimeElement(TreeNodeModel node, Grid nodeGrid)
        {
            FrameworkElement startTimeElement = new FrameworkElement();
            if (node.StartOption.Equals("TIME"))
            {
                if (node.StartOptionTime > 0)
                {
                    //得到真实的时间数值，然后进行格式化，使用Tooltip显示。
                    string displaytooltip = string.Format(ApwDlgRes.Unit_Procedures_Diagram_StartAtTime, node.StartOptionRealTime, node.StartOptionTimeUnit);
                    // The tooltip shows the raw START_TIME value with its own unit, not the hr
                    // value used for layout.
                    startTimeElement = DrawingForNode.DrawingRect(15, 0, 1, _marginWidth, 11, node, true);
                    startTimeElement.ToolTip = displaytooltip;
                }
            }
            else//如果run option为panel operator。
            {
                startTimeElement = DrawingForNode.DrawingPrism(0, 0, 0, 1, _marginWidth, _unitWidth, node, true);
                // This tooltip depends on current model values, so it is built when the mouse
                // enters rather than here.
                startTimeElement.MouseEnter += StartTimeParentElement_MouseEnter;
            }
            nodeGrid.Children.Add(startTimeElement);
        }

        /// <summary>
        /// Adds two shapes per operation, a compact one and a detailed one. Both carry the same
        /// NodeTage, both are bound to the step's expand state and to the operation's ToolTip, and
        /// both are wired to the hover and click handlers.
        /// </summary>
        private void DrawElementForTreeNode(TreeNodeModel node, Grid nodeGrid)
        {
            DrawStartTimeElement(node, nodeGrid);
            int column = 3;
            int index = 0;
            double rightMargin;
            double leftMargin;
            foreach (TreeNodeModel child in node.Children)
            {
                // The detailed shape's margins depend on its position and the start marker. The
                // first operation after a timed bar or a prism start uses a left margin of -4, and
                // after a zero-time TIME start it uses 26. Middle operations use 11 and 5, and the
                // last uses 11 and 21.5. With a single operation the first-operation values apply,
                // for example (-4, 24.5) after a non-TIME start.
                if (index == 0)
                {
                    if (node.StartOption.Equals("TIME"))
                    {
                        if (node.StartOptionTime > 0)
                        {
                            if (node.Children.Count > 1)
                            {
                                leftMargin = -4;
                                rightMargin = 5;
                            }
                            else
                            {
                                leftMargin = -4;
                                rightMargin = 24.5;
                            }
                        }
                        else if (node.Children.Count > 1)
                        {
                            leftMargin = 26;
                            rightMargin = 5;
                        }
                        else
                        {
                            leftMargin = 26;
                            rightMargin = 21;
                        }
                    }
                    else if (node.Children.Count > 1)
                    {
                        leftMargin = -4;
                        rightMargin = 5;
                    }
                    else
                    {
                        leftMargin = -4;
                        rightMargin = 24.5;
                    }
                }
                else if (index != node.Children.Count - 1)
                {
                    leftMargin = 11;
                    rightMargin = 5;
                }
                else
                {
                    leftMargin = 11;
                    rightMargin = 21.5;
                }

                FrameworkElement parentElement;
                FrameworkElement childElement;
                // VARIABLE operations are drawn as prisms and all others as rectangles. The
                // detailed prism gets a left margin one less than the rectangle would.
                if (child.OptionType == "VARIABLE")
                {
                    parentElement = DrawingForNode.DrawingPrism(0, 0, 0, column, _marginWidth, 11, child, false);
                    childElement = DrawingForNode.DrawingPrism(0, 0, index + 1, column, leftMargin - 1, rightMargin, child, false);
                }
                else
                {
                    parentElement = DrawingForNode.DrawingRect(15, 0, column, _marginWidth, 11, child, false);
                    childElement = DrawingForNode.DrawingRect(15, index + 1, column, leftMargin, rightMargin, child, false);
                }
                childElement.Visibility = Visibility.Collapsed;

                NodeTage nodeTage = new NodeTage();
                // NodePath is "<step>.Operations.<operation>", for example "S1.Operations.OP1".
                // The click handler appends it to the trimmed data path to build the navigation
                // target.
                nodeTage.NodePath = node.Name + ".Operations." + child.Name;
                nodeTage.TreeNode = child;
                parentElement.Tag = nodeTage;
                childElement.Tag = nodeTage;

                // The compact shape follows the step's expand state, and the detailed shape
                // follows its parent step through the leaf branch of TreeNodeBindingGraphics.
                TreeNodeBindingGraphics(parentElement, node);
                TreeNodeBindingGraphics(childElement, child);
                TooltipBinding(parentElement, childElement, child);

                parentElement.MouseLeftButtonDown += Element_MouseLeftButtonDown;
                childElement.MouseLeftButtonDown += Element_MouseLeftButtonDown;
                parentElement.MouseEnter += parent_Element_MouseEnter;
                childElement.MouseEnter += child_Element_MouseEnter;
                parentElement.MouseLeave += parent_Element_MouseLeave;
                childElement.MouseLeave += child_Element_MouseLeave;

                nodeGrid.Children.Add(parentElement);
                nodeGrid.Children.Add(childElement);
                // Moves to the bar column of the next operation pair.
                column += 2;
                index++;
            }
        }

        /// <summary>stepUopper tone to hover，Tooltip using a delegate to implement delay tooltip is displayed
        /// Mouse entry event handler for Step
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartTimeParentElement_MouseEnter(object sender, MouseEventArgs e)
        {
            // This handler reads a TreeNodeModel from the Tag, where the operation handlers read a
            // NodeTage.
            var shape = sender as Shape;
            var node = shape.Tag as TreeNodeModel;
            string tooltip = GenerateStartProcessVariableTooltip(node.Name);
            // An empty start text disables the shape's tooltip rather than showing an empty box.
            if (string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetIsEnabled(shape, false);
            }
            else
            {
                ToolTipService.SetIsEnabled(shape, true);
                shape.ToolTip = tooltip;
            }
        }

        /// <summary>operationUopper tone to hover，Tooltip using a delegate to implement delay tooltip is displayed
        /// Leave the mouse event handler for operation and process the mouse hover back to bright blue
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void child_Element_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the resting fill and a stroke thickness of 1 when the mouse leaves.
            var shape = sender as Shape;
            var color = Color.FromRgb(217, 241, 255);
            DrawingForNode.FillColor(shape, color);
            shape.StrokeThickness = 1;
        }

        /// <summary>stepUopper tone to hover，Tooltip using a delegate to implement delay tooltip is displayed
        /// Leave the mouse event handler for Step and change the mouse from bright color to lighter blue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void parent_Element_MouseLeave(object sender, MouseEventArgs e)
        {
            // Same reset as for the detailed shape.
            var shape = sender as Shape;
            var color = Color.FromRgb(217, 241, 255);
            DrawingForNode.FillColor(shape, color);
            shape.StrokeThickness = 1;
        }

        /// <summary>operationUopper tone to hover，Tooltip using a delegate to implement delay tooltip is displayed
        /// Get into operationmouse event handler, mouse provides prompt, mouse hover back to bright yellow
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void child_Element_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sets the hover fill, then rebuilds the tooltip from the model so it shows current
            // values. The shape gets the text through its ToolTip binding to the node.
            var shape = sender as Shape;
            var color = Color.FromRgb(249,228,141);
            DrawingForNode.FillColor(shape, color);
            var nodeTag = shape.Tag as NodeTage;
            GetOperationIconTooltip(nodeTag.TreeNode);
        }

        /// <summary>stepUopper tone to hover，Tooltip using a delegate to implement delay tooltip is displayed
        /// Enter the step mouse event handler, the mouse provides a prompt, and the mouse is changed from bright yellow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void parent_Element_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same as for the detailed shape: the fill changes and the operation tooltip is
            // rebuilt.
            var shape = sender as Shape;
            var color = Color.FromRgb(249, 228, 141);
            DrawingForNode.FillColor(shape, color);                        
            var node = shape.Tag as NodeTage;
            GetOperationIconTooltip(node.TreeNode);
        }

        /// <summary>Update only after the value changes of node. Too expensive to be too complexupdate it after generatingtooltip
        /// Update the tooltip of node
        /// </summary>
        private void UpdateTooltip()
        {
            // Rebuilds the tooltip of every operation of every step, with the edit hint.
            foreach (TreeNodeModel stepnode in ItemsSourceData)
            {
                foreach(TreeNodeModel node in stepnode.Children)
                {
                    GetOperationIconTooltip(node, true);
                }
            }
        }

        /// <summary>gets operationtooltip information
        /// Gets node's toolip information
        /// </summary>
        /// <param name="node">node</param>
        /// <param name="displayClickEdit">Displays a prompt operation that click edit option : TRUE；hideden:FALSE</param>
        private void GetOperationIconTooltip(TreeNodeModel node, bool displayClickEdit = true)
        {
            // Builds the tooltip text in this order: the operation header, one line per SET_VALUE
            // entry, a stop line (or the VARIABLE stop conditions), then the edit hint when
            // displayClickEdit is true. The StringBuilder itself is stored in node.ToolTip, and
            // the bound shapes show its text.
            StringBuilder strBuild = new StringBuilder();
            strBuild.Append(ApwDlgRes.Unit_Procedures_Diagram_Operation + " " + node.Name + "\n");

            strBuild.Append("\n");
            string setValueDescription = "";
            string varType = "";
            // For step "S1" and operation "OP1", relativePath is _dataPath +
            // ".S1.Subobjects.Operations.OP1". The set values are the child_ids of
            // ".Input.SET_VALUE.OP1" under it.
            string relativePath = string.Format(_dataPath + ".{0}.Subobjects.Operations.{1}", node.Parent.Name, node.Name);
            string setValuePath = string.Format(relativePath + ".Input.SET_VALUE.{0}", node.Name);
            //setvalue node
            var setvaluechildchildids = VisualTreeViewModel.ExpandDataPathAndGet(setValuePath, "child_ids");
            Collection<string> valuesetNode = CxsConverter.ValueToStringCollection(setvaluechildchildids);
            if (valuesetNode != null)
            {
                foreach (var nodename in valuesetNode)
                {
                    // The variable type is kept only when it appears in StreamVarList, and it is
                    // appended once, after the first shown prompt value, then cleared. varType is
                    // declared outside the loop, so a match not used for one entry carries over to
                    // the next.
                    var vartypevalue = VisualTreeViewModel.ExpandDataPathAndGet(relativePath + ".Input.FVN_VARTYPE." + nodename, "value");
                    var varTypeNode = CxsConverter.ValueToString(vartypevalue);
                    if (null != varTypeNode)
                    {
                        foreach (string strVar in MMOperatingSteps_Steps_Config_ViewModel.StreamVarList())
                        {
                            if (strVar == varTypeNode)
                            {
                                varType = varTypeNode;
                            }
                        }
                    }
                    // Prompts is filled on first use.
                    if (MMOperatingSteps_Steps_Config_ViewModel.Prompts == null)
                    {
                        MMOperatingSteps_Steps_Config_ViewModel.VAPromptInit();
                    }
                    // A prompt contributes its value when that value is non-empty. A prompt marked
                    // HideWhenLocked also needs can_enter to read "1", and a missing can_enter
                    // counts as "0". Example: values "A" and "B" with type "V" give "A.V.B.",
                    // which becomes "A.V.B" after the final dot is trimmed.
                    foreach (var epath in MMOperatingSteps_Steps_Config_ViewModel.Prompts)
                    {
                        var evalue = VisualTreeViewModel.ExpandDataPathAndGet(relativePath + ".Input" + "." + epath.Variable + "." + nodename, "value");
                        var valuestr = CxsConverter.ValueToString(evalue);
                        var canenter = VisualTreeViewModel.ExpandDataPathAndGet(relativePath + ".Input" + "." + epath.Variable + "." + nodename, "can_enter");
                        var canSetStr = CxsConverter.ValueToString(canenter);
                        if (canSetStr == null)
                        {
                            canSetStr = "0";
                        }
                        if (!String.IsNullOrEmpty(valuestr))
                        {
                            if (!epath.HideWhenLocked || canSetStr == "1")
                            {
                                if (epath.ConvertToMixedCase)
                                {
                                    valuestr = MMOperatingSteps_Steps_Config_ViewModel.StrConvMixCase(valuestr);
                                }
                                setValueDescription = setValueDescription + valuestr + ".";
                                if (!String.IsNullOrEmpty(varType))
                                {
                                    setValueDescription = setValueDescription + varType + ".";
                                    varType = "";
                                }
                            }
                        }
                    }
                    if (setValueDescription.EndsWith("."))
                    {
                        setValueDescription = setValueDescription.Substring(0, setValueDescription.Length - 1);
                    }
                    var setValue = CxsConverter.ValueToDouble(VisualTreeViewModel.ExpandDataPathAndGet(setValuePath + "." + nodename, "value"));

                    string setUomPath = string.Format(relativePath + ".Input.SET_UOM.{0}.{1}", node.Name, nodename);

                    var setUomvalue = VisualTreeViewModel.ExpandDataPathAndGet(setUomPath, "value");
                    var setUom = CxsConverter.ValueToString(setUomvalue);

                    string rampTimePath = string.Format(relativePath + ".Input.RAMP_TIME.{0}.{1}", node.Name, nodename);
                    var ramptimevalue = VisualTreeViewModel.ExpandDataPathAndGet(rampTimePath, "value");
                    var rampTime = CxsConverter.ValueToString(ramptimevalue);

                    var ramptimeuom = VisualTreeViewModel.ExpandDataPathAndGet(rampTimePath, "uom");
                    var rampTimeUom = CxsConverter.ValueToString(ramptimeuom);

                    var setValueStr = string.Empty;
                    if (setValue != null)
                    {
                        // The g6 format keeps six significant digits; for example, 123.456789
                        // becomes "123.457".
                        setValueStr = string.Format("{0:g6}", setValue);
                    }

                    // A missing ramp time, or one reading "0", gives the plain set line. Otherwise
                    // the ramp line also shows the ramp time and its unit.
                    if (rampTime == null || rampTime.Equals("0"))
                    {
                        string setvaluedescription = string.Format(ApwDlgRes.Unit_Procedures_Diagram_SetDescription + "\n", setValueDescription, setValueStr, setUom);
                        strBuild.Append(setvaluedescription);
                    }
                    else
                    {
                        string ramptimedescription = string.Format(ApwDlgRes.Unit_Procedures_Diagram_RampDescription + "\n", setValueDescription, setValue, setUom, rampTime, rampTimeUom);
                        strBuild.Append(ramptimedescription);
                    }
                    // Reset so the next set value starts its own description.
                    setValueDescription = "";
                }
            }
            else
            {
                node.ToolTip = strBuild;
            }
            strBuild.Append("\n");
            // A null time is stored as 0 on the node. CalculateWidth treats null and 0 alike, so
            // this does not change the layout.
            if (node.OperationTime == null)
            {
                node.OperationTime = 0;
            }
            // Non-VARIABLE operations show the raw stop time with its unit and the label set in
            // AnalysisDataPath. VARIABLE operations list their stop conditions instead.
            if (node.OptionType != "VARIABLE")
            {
                string typevalue = string.Empty;

                if (node.OperationRealUnitTime != null)
                {
                    typevalue = string.Format("{0:g6}", node.OperationRealUnitTime);
                }
                strBuild.Append(string.Format(ApwDlgRes.Unit_Procedures_Diagram_StopDescription + "\n", node.OptionTypeDescription, typevalue, node.OperationTimeUnit));
            }
            else
            {
                ProcessVariableTooltip(node, ref strBuild);
            }
            //Displays a prompt operation that click edit option
            if (displayClickEdit)
            {
                strBuild.Append("\n");
                strBuild.Append(ApwDlgRes.Unit_Procedures_Diagram_EditOperation);
            }
            node.ToolTip = strBuild;

        }

        private EventHandler varTooltipDependencies_PropertyDependencyChangedHandler
        {
            get
            {
                return _varTooltipDependencies_PropertyDependencyChangedHandler ?? (_varTooltipDependencies_PropertyDependencyChangedHandler = (d, e) =>
                {
                    UpdateTooltip();
                });
            }
        }

        /// <summary>
        /// Appends the stop conditions of a VARIABLE operation from its STOP_VALUE entries, and
        /// appends nothing when there are none. Several entries get a heading line and plain lines;
        /// a single entry gets a StopWhen prefix.
        /// </summary>
        private void ProcessVariableTooltip(TreeNodeModel node, ref StringBuilder strBuild)
        {
            string setValueDescription = "";
            string varType = "";
            string commonRelativePath = string.Format(_dataPath + ".{0}.Subobjects.Operations.{1}", node.Parent.Name, node.Name);
            string relativePath = string.Format(commonRelativePath + ".Input.STOP_VALUE.{0}", node.Name);
            //childvalue
            var setValuechildchildids = VisualTreeViewModel.ExpandDataPathAndGet(relativePath, "child_ids");
            Collection<string> stopValueNode = CxsConverter.ValueToStringCollection(setValuechildchildids);
            if (stopValueNode == null)
            {
                return;
            }
            if (stopValueNode.Count > 1)
            {
                strBuild.Append(ApwDlgRes.Unit_Procedures_Diagram_StopEventsOccur + "\n");
            }

            foreach (string nodename in stopValueNode)
            {
                // The description is built as in GetOperationIconTooltip, but the type list here
                // is streamVarTypes, read directly.
                var vartypevalue = VisualTreeViewModel.ExpandDataPathAndGet(commonRelativePath + ".Input.FVN_VARTYPE." + nodename, "value");
                var varTypeNode = CxsConverter.ValueToString(vartypevalue);

                if (varTypeNode != null)
                {
                    foreach (string strVar in MMOperatingSteps_Steps_Config_ViewModel.streamVarTypes)
                    {
                        if (strVar == varTypeNode)
                        {
                            varType = varTypeNode;
                        }
                    }
                }
                if (MMOperatingSteps_Steps_Config_ViewModel.Prompts == null)
                {
                    MMOperatingSteps_Steps_Config_ViewModel.VAPromptInit();
                }
                foreach (var epath in MMOperatingSteps_Steps_Config_ViewModel.Prompts)
                {
                    var evalue = VisualTreeViewModel.ExpandDataPathAndGet(commonRelativePath + ".Input" + "." + epath.Variable + "." + nodename, "value");
                    var valuestr = CxsConverter.ValueToString(evalue);
                    var canenter = VisualTreeViewModel.ExpandDataPathAndGet(commonRelativePath + ".Input" + "." + epath.Variable + "." + nodename, "can_enter");
                    var canSetStr = CxsConverter.ValueToString(canenter);
                    if (canSetStr == null)
                    {
                        canSetStr = "0";
                    }
                    if (!String.IsNullOrEmpty(valuestr))
                    {
                        if (!epath.HideWhenLocked || canSetStr == "1")
                        {
                            if (epath.ConvertToMixedCase)
                            {
                                valuestr = MMOperatingSteps_Steps_Config_ViewModel.StrConvMixCase(valuestr);
                            }
                            setValueDescription = setValueDescription + valuestr + ".";
                            if (!String.IsNullOrEmpty(varType))
                            {
                                setValueDescription = setValueDescription + varType + ".";
                                varType = "";
                            }
                        }
                    }
                }
                if (setValueDescription.EndsWith("."))
                {
                    setValueDescription = setValueDescription.Substring(0, setValueDescription.Length - 1);
                }
                //the end value
                var end = VisualTreeViewModel.ExpandDataPathAndGet(relativePath + "." + nodename, "value");
                var endvalue = CxsConverter.ValueToDouble(end);
                string endUomPath = string.Format(commonRelativePath + ".Input.STOP_UOM.{0}.{1}", node.Name, nodename);

                var enduomvalue = VisualTreeViewModel.ExpandDataPathAndGet(endUomPath, "value");
                var endUomStr = CxsConverter.ValueToString(enduomvalue);

                string fromStrPath = string.Format(commonRelativePath + ".Input.STOP_FROM.{0}.{1}", node.Name, nodename);

                var getfromStrValue = VisualTreeViewModel.ExpandDataPathAndGet(fromStrPath, "value");

                var fromStr = CxsConverter.ValueToString(getfromStrValue);

                var endValueStr = string.Empty;
                if (endvalue != null)
                {
                    endValueStr = string.Format("{0:g6}", endvalue);
                }
                // This is checked per entry, so with several stop values the maximum-time line is
                // appended once for each. It appears when the hr-converted OPER_MAXTIM text
                // differs from "24", and it shows the value in its own unit.
                string maxtimePath = string.Format(commonRelativePath + ".Input.OPER_MAXTIM.{0}", node.Name);

                var maxtime = VisualTreeViewModel.ExpandDataPathAndGet(maxtimePath, "value", "hr");

                var stpStr = CxsConverter.ValueToString(maxtime);
                if (!stpStr.Equals("24"))
                {
                    var timevalue = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(maxtimePath, "value"));
                    var timeUom = CxsConverter.ValueToString(VisualTreeViewModel.ExpandDataPathAndGet(maxtimePath, "uom"));
                    strBuild.Append(ApwnResources.MMBatchSep_OpStep_Config_StopCondition + " " + timevalue + " " + timeUom + "." + "\n");
                }

                var stopfrom = string.Empty;
                // A STOP_FROM of "ABOVE" picks the LessThan text, and any other value picks
                // GreaterThan.
                if (fromStr.Equals("ABOVE"))
                {
                    stopfrom = ApwDlgRes.Unit_Procedures_Diagram_LessThan;
                }
                else
                {
                    stopfrom = ApwDlgRes.Unit_Procedures_Diagram_GreaterThan;
                }
                if (stopValueNode.Count == 1)
                {
                    strBuild.Append(ApwDlgRes.Unit_Procedures_Diagram_StopWhen + " " + setValueDescription + " " + stopfrom + " " + endValueStr + " " + endUomStr + "." + "\n");
                }
                else
                {
                    strBuild.Append(setValueDescription + " " + stopfrom + " " + endValueStr + " " + endUomStr + "." + "\n");
                }
                // Reset so each stop entry builds its own description.
                setValueDescription = "";
            }
        }

        /// <summary>
        /// Builds the start-condition text for a step from its first START_VALUE entry only. It
        /// returns an empty string when there is no entry or the entry's FVN_VARTYPE is missing,
        /// which disables the tooltip in StartTimeParentElement_MouseEnter. Otherwise the text is
        /// the StartWhen prefix, the description, the direction, the value and the unit.
        /// </summary>
        private string GenerateStartProcessVariableTooltip(string nodeName)
        {
            string strStartValue = string.Empty;
            string tempPath = _dataPath + "." + nodeName;
            string startValuePath = string.Format("{0}.{1}.{2}", _dataPath, nodeName, "Input.START_VALUE");
            //setValuechildids
            var setStartvaluechildchildids = VisualTreeViewModel.ExpandDataPathAndGet(startValuePath, "child_ids");
            string[] strStartValueNode = CxsConverter.ValueToStringArray(setStartvaluechildchildids);
            if (strStartValueNode == null || strStartValueNode.Length == 0)
            {
                return strStartValue;
            }
            string nodename = strStartValueNode[0];
            string setValueDescription = "";
            string varType = "";
            var varTypeNodePath = string.Format("{0}.{1}.{2}", tempPath, "Input.FVN_VARTYPE", nodename);
            var varTypeNodeValue = VisualTreeViewModel.ExpandDataPathAndGet(varTypeNodePath, "value");
            var varTypeNode = CxsConverter.ValueToString(varTypeNodeValue);
            if (varTypeNode == null)
            {
                return strStartValue;
            }
            // streamVarTypes is filled by StreamVarList when it has not been set yet.
            if (MMOperatingSteps_Steps_Define_ViewModel.streamVarTypes == null)
            {
                MMOperatingSteps_Steps_Define_ViewModel.StreamVarList();
            }
            foreach (string vartype in MMOperatingSteps_Steps_Define_ViewModel.streamVarTypes)
            {
                if (vartype == varTypeNode)
                {
                    varType = varTypeNode;
                }
            }
            if (MMOperatingSteps_Steps_Config_ViewModel.Prompts == null)
            {
                MMOperatingSteps_Steps_Config_ViewModel.VAPromptInit();
            }
            foreach (var epath in MMOperatingSteps_Steps_Config_ViewModel.Prompts)
            {
                var evalue = VisualTreeViewModel.ExpandDataPathAndGet(tempPath + ".Input" + "." + epath.Variable + "." + nodename, "value");
                var valuestr = CxsConverter.ValueToString(evalue);
                var canenter = VisualTreeViewModel.ExpandDataPathAndGet(tempPath + ".Input" + "." + epath.Variable + "." + nodename, "can_enter");
                var canSetStr = CxsConverter.ValueToString(canenter);
                if (canSetStr == null)
                {
                    canSetStr = "0";
                }
                if (!String.IsNullOrEmpty(valuestr))
                {
                    if (!epath.HideWhenLocked || canSetStr == "1")
                    {
                        if (epath.ConvertToMixedCase)
                        {
                            valuestr = MMOperatingSteps_Steps_Define_ViewModel.StrConvMixCase(valuestr);
                        }
                        setValueDescription = setValueDescription + valuestr + ".";
                        if (!String.IsNullOrEmpty(varType))
                        {
                            setValueDescription = setValueDescription + varType + ".";
                            varType = "";
                        }
                    }
                }
            }
            if (setValueDescription.EndsWith("."))
            {
                setValueDescription = setValueDescription.Substring(0, setValueDescription.Length - 1);
            }
            if (setValueDescription.EndsWith("."))
            {
                setValueDescription = setValueDescription.Substring(0, setValueDescription.Length - 1);
            }
            //the end value
            var end = VisualTreeViewModel.ExpandDataPathAndGet(tempPath + ".Input.START_VALUE" + "." + nodename, "value");
            var endvalue = CxsConverter.ValueToDouble(end);
            var endUomPath = string.Format("{0}.{1}.{2}.{3}", tempPath, "Input", "START_UOM", nodename);
            var enduomvalue = VisualTreeViewModel.ExpandDataPathAndGet(endUomPath, "value");
            var endUomStr = CxsConverter.ValueToString(enduomvalue);

            var startFromPath = string.Format("{0}.{1}.{2}.{3}", tempPath, "Input", "START_FROM", nodename);
            var getStartFromStrValue = VisualTreeViewModel.ExpandDataPathAndGet(startFromPath, "value");
            var fromStr = CxsConverter.ValueToString(getStartFromStrValue);

            var endValueStr = string.Empty;
            if (endvalue != null)
            {
                endValueStr = string.Format("{0:g6}", endvalue);
            }
            var stopfrom = string.Empty;
            // Uses the same direction mapping as the stop conditions: "ABOVE" gives the LessThan
            // text.
            if (fromStr.Equals("ABOVE"))
            {
                stopfrom = ApwDlgRes.Unit_Procedures_Diagram_LessThan;
            }
            else
            {
                stopfrom = ApwDlgRes.Unit_Procedures_Diagram_GreaterThan;
            }
            // The resource text is joined into the format string, so {0} to {2} are filled in
            // after it.
            strStartValue = string.Format(ApwDlgRes.Unit_Procedures_Diagram_StartWhen + " {0} " + stopfrom + " {1} {2}", setValueDescription, endValueStr, endUomStr);

            return strStartValue;
        }

        /// <summary>jump toucheventhandler
        /// event handler for MouserLeftDown
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event</param>
        private void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Navigation runs later on the dispatcher at DataBind priority. The event is marked
            // handled at once, before that work runs.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                var nodeElement = sender as FrameworkElement;
                var fframeViewModel = VisualTreeUnityContainer.Resolve<MMViewModel>();
                NodeTage nodeTage = nodeElement.Tag as NodeTage;
                // Nothing happens before a data path has been analysed.
                if (string.IsNullOrEmpty(_dataPath))
                {
                    return;
                }
                string strDataPath = _dataPath;

                // Example: "Q.Blocks.B1.Data.Subobjects.Unit Procedures" loses each "Data.", is
                // cut to start at "Blocks", and then loses "Subobjects.", giving "Blocks.B1.Unit
                // Procedures". With NodePath "S1.Operations.OP1", the target is
                // "Simulation!Blocks.B1.Unit Procedures.S1.Operations.OP1". Paths without "Blocks"
                // only lose the "Top.appModelV8." text.
                if (strDataPath.Contains("Blocks"))
                {
                    //Blocks/B1/Data/Vertucal steam cracking/Data/SUBDIAG/Data/MMBS/Data/Unit Procedures/Data
                    strDataPath = strDataPath.Replace("Data.", "");
                    strDataPath = strDataPath.Substring(strDataPath.IndexOf("Blocks"));

                }
                else
                {

                    //Top.appModelV8.MMBatS_1/Data/MMBS/Data/Unit Procedures/Data
                    strDataPath = strDataPath.Replace("Top.appModelV8.", "");

                }
                strDataPath = strDataPath.Replace("Subobjects.", "");
                var displayTreeItems = "Simulation!" + strDataPath + "." + nodeTage.NodePath;
                fframeViewModel.GoToNode(displayTreeItems, null, false);
            }), System.Windows.Threading.DispatcherPriority.DataBind);
            e.Handled = true;
        }

        /// <summary>
        /// Binds Visibility to a step's IsExpanded. A leaf operation uses its parent step with
        /// BoolToChildrenVisibilityConverter, and a step uses itself with
        /// BoolToParentVisibilityConverter.
        /// </summary>
        private void TreeNodeBindingGraphics(FrameworkElement element, TreeNodeModel node)
        {
            TreeNodeModel visibilityBindingNode;
            IValueConverter converter;
            if (node.IsLeafNode)
            {
                visibilityBindingNode = node.Parent;
                converter = new BoolToChildrenVisibilityConverter();
            }
            else//if node as parent
            {
                visibilityBindingNode = node;
                converter = new BoolToParentVisibilityConverter();
            }
            Binding binding = new Binding()
            {
                Source = visibilityBindingNode,
                Path = new PropertyPath("IsExpanded"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = converter
            };
            BindingOperations.SetBinding(element, VisibilityProperty, binding);
        }

        private void TooltipBinding(FrameworkElement parentElement, FrameworkElement childElement, TreeNodeModel node)
        {
            // One binding object serves both shapes, so both show whatever was last assigned to
            // node.ToolTip.
            Binding tooltipBinding = new Binding()
            {
                Source = node,
                Path = new PropertyPath("ToolTip"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(parentElement, ToolTipProperty, tooltipBinding);
            BindingOperations.SetBinding(childElement, ToolTipProperty, tooltipBinding);
        }
        /// <summary>
        /// ItemsSource 绑定事件
        /// </summary>
        public static readonly DependencyProperty ItemsSourceDataProperty =
           DependencyProperty.Register("ItemsSourceData", typeof(IList<TreeNodeModel>), typeof(UnitProceduresDiagram));

        /// <summary>
        /// gets or sets the data source
        /// </summary>
        public IList<TreeNodeModel> ItemsSourceData
        {
            get { return (IList<TreeNodeModel>)GetValue(ItemsSourceDataProperty); }
            // Only this CLR setter redraws. SetValue or a binding on ItemsSourceDataProperty
            // bypasses it and leaves grid1 unchanged.
            set
            {
                SetValue(ItemsSourceDataProperty, value);
                InitializeGrid();
            }
        }

        /// <summary>
        /// Clears grid1 and rebuilds it with one Auto row and one step grid per item. Widths are
        /// calculated for all rows before any grid is built, because the over-width scaling of
        /// every row uses the maxwidth of the widest row.
        /// </summary>
        private void InitializeGrid()
        {
            grid1.Children.Clear();
            grid1.RowDefinitions.Clear();
            Boolean haveoverwidth = false;
            double maxwidth = 0.0;
            double minwidth = 0.0;
            double removeMarginWidth = 0.0;
            List<double> actualWidthList = new List<double>();
            List<double> removeMarginWidthList = new List<double>();
            CalculateWidth(ref maxwidth, ref minwidth, ref removeMarginWidth, ref haveoverwidth, actualWidthList, removeMarginWidthList);
            for (int i = 0; i < ItemsSourceData.Count; i++)
            {
                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = GridLength.Auto;
                grid1.RowDefinitions.Add(rowDef);
                Grid nodeGrid = CreateGrid(maxwidth, minwidth, removeMarginWidth, haveoverwidth, ItemsSourceData[i], i, actualWidthList, removeMarginWidthList);
                grid1.Children.Add(nodeGrid);
            }
        }

        private void menuExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Expands each step and its children. The shapes follow through their IsExpanded
            // bindings.
            foreach (TreeNodeModel item in ItemsSourceData)
            {
                item.IsExpanded = true;
                item.SetChildrenExpanded(true);
            }
        }

        private void menuUnExpandAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeNodeModel item in ItemsSourceData)
            {
                item.IsExpanded = false;
                item.SetChildrenExpanded(false);
            }
        }

        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focuses the tree item under the cursor and stops the event there.
            TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (item != null)
            {
                item.Focus();
                e.Handled = true;
            }
        }

        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // The exact runtime type is compared, so a subclass of T is not matched. Reaching the
            // root returns null.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        private void scrollviewer1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the two scroll viewers at the same vertical offset. Once the offsets match
            // they stop changing, so the pair settles.
            scrollviewer2.ScrollToVerticalOffset(scrollviewer1.ContentVerticalOffset);
        }

        private void scrollviewer2_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            scrollviewer1.ScrollToVerticalOffset(scrollviewer2.ContentVerticalOffset);
        }

        private void treeView1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Expand All is enabled when some step is collapsed, and Collapse All when some step
            // is expanded. With no steps, both stay disabled.
            treeView1.ContextMenu.IsOpen = true;
            ItemCanCollapse = false;
            ItemCanExpand = false;
            foreach (TreeNodeModel item in ItemsSourceData)
            {
                if (item.IsExpanded)
                {
                    ItemCanCollapse = true;
                }
                else
                {
                    ItemCanExpand = true;
                }
            }
            menuExpandAll.IsEnabled = ItemCanExpand;
            menuUnExpandAll.IsEnabled = ItemCanCollapse;
        }

        private void TreeNode_MouserEnter(object sender, MouseEventArgs e)
        {
            StackPanel stackPanel = sender as StackPanel;
            TreeNodeModel node = stackPanel.DataContext as TreeNodeModel;
            // The tooltip appears after 300 ms. Operations, which have a Parent, rebuild their
            // node tooltip without the edit hint, and steps show their DESCRIPTION input.
            ToolTipService.SetInitialShowDelay(stackPanel, 300);
            var back = new SolidColorBrush(Colors.SkyBlue);
            back.Opacity = 0.3;
            stackPanel.Background = back;
            if (node.Parent != null)
            {
                GetOperationIconTooltip(node, false);
            }
            else//process 
            {
                string description = string.Format(_dataPath + ".{0}.Input.DESCRIPTION", node.Name);
                var descriptionValue = VisualTreeViewModel.ExpandDataPathAndGet(description, "value");
                string tooltipText = CxsConverter.ValueToString(descriptionValue);
                stackPanel.ToolTip = tooltipText;
            }

        }

        private void TreeNode_MouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel stackPanel = sender as StackPanel;
            // Clears the hover highlight.
            var back = new SolidColorBrush(Colors.Transparent);
            stackPanel.Background = back;
        }

        private void treeView1_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel delta is positive when the wheel rolls away from the user, so the offset
            // decreases; a delta of 120 moves the view up by 120 units.
            var targetOffset = this.scrollviewer2.VerticalOffset - e.Delta;
            this.scrollviewer2.ScrollToVerticalOffset(targetOffset);
        }
    }
}
