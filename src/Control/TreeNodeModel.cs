/*
 * Holds the state of one node in the operating-steps tree: identity, shape and position values,
 * operation and start-option timing, and links to its parent and children. Only ToolTip,
 * IsExpanded, IsSelected and IsActive raise PropertyChanged, so changes to the other properties
 * are not pushed to bound views. Changing IsExpanded also writes the new state into
 * UnitProceduresDiagram.DicNodeExpandState under the node's Name. IsExpanded and IsActive both
 * announce ItemImage, which picks a folder icon from the leaf, active and expanded flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelneLia.LanroVex.MMForms.OperatingSteps.Control
{
    public class TreeNodeModel : INotifyPropertyChanged
    {
        private string _id;
        private string _name;

        // Indicates whether node is expanded or collapsed.
        private bool _isExpanded;

        // Indicates whether an item is selected.
        private bool _isSelected;

        /// <summary>
        /// Nodes start active, so a non-leaf node shows the open or closed folder icon until
        /// IsActive is set to false.
        /// </summary>
        private bool _isActive = true;

        private bool _isRect;

        private bool _isLeafNode;

        private int _rowInt;

        private int _columnInt;

        private StringBuilder _toolTip;

        private string _optionType;

        private string _optionTypeDescription;

        private double? _operationTime;

        private string _operationTimeUnit;

        private double? _operationRealUnitTime;

        private IList<TreeNodeModel> _children;

        private TreeNodeModel _parent;

        private double _multiple;

        private string _startOption;

        /// <summary>
        /// This defaults to 0 where the other nullable times default to null, so a new node reports
        /// a start time of zero rather than no value.
        /// </summary>
        private double? _startOptionTime = 0;

        private double? _startOptionRealTime;

        private string _startOptionTimeUnit;

        public TreeNodeModel()
        {
            // Children starts as an empty list, so SetChildrenExpanded can iterate it right away.
            // The setter can still replace it with null.
            Children = new List<TreeNodeModel>();
            // _isExpanded is already false, so the setter skips its body: no entry is written to
            // DicNodeExpandState and no event is raised.
            IsExpanded = false;
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool IsRect
        {
            get { return _isRect; }
            set { _isRect = value; }
        }

        public bool IsLeafNode
        {
            get { return _isLeafNode; }
            set { _isLeafNode = value; }
        }

        public int RowInt
        {
            get { return _rowInt; }
            set { _rowInt = value; }
        }

        public int ColumnInt
        {
            get { return _columnInt; }
            set { _columnInt = value; }
        }

        /// <summary>
        /// Replacing the builder raises ToolTip, but editing the text inside the existing builder
        /// does not.
        /// </summary>
        public StringBuilder ToolTip
        {
            get { return _toolTip; }
            set
            {
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }

        public string OptionType
        {
            get { return _optionType; }
            set { _optionType = value; }
        }

        public string OptionTypeDescription
        {
            get { return _optionTypeDescription; }
            set { _optionTypeDescription = value; }
        }

        public double? OperationTime
        {
            get { return _operationTime; }
            set { _operationTime = value; }
        }

        public string OperationTimeUnit
        {
            get { return _operationTimeUnit; }
            set { _operationTimeUnit = value; }
        }

        public double? OperationRealUnitTime
        {
            get { return _operationRealUnitTime; }
            set { _operationRealUnitTime = value; }
        }

        public double Multiple
        {
            get { return _multiple; }
            set { _multiple = value; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // The guard makes repeated sets of the same value silent, so the shared dictionary
                // and both notifications are touched only on a real change.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    // The state is recorded before notifying, so handlers reacting to IsExpanded
                    // already see the dictionary updated.
                    ChangeNodeExpandState();
                    OnPropertyChanged("IsExpanded");
                    OnPropertyChanged("ItemImage");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged("IsActive");
                // Unlike IsExpanded, this setter has no equality check, so every assignment raises
                // both events even when the value is unchanged.
                OnPropertyChanged("ItemImage");
            }
        }

        public string StartOption
        {
            get { return _startOption; }
            set { _startOption = value; }
        }

        public double? StartOptionTime
        {
            get { return _startOptionTime; }
            set { _startOptionTime = value; }
        }

        public double? StartOptionRealTime
        {
            get { return _startOptionRealTime; }
            set { _startOptionRealTime = value; }
        }

        public string StartOptionTimeUnit
        {
            get { return _startOptionTimeUnit; }
            set { _startOptionTimeUnit = value; }
        }

        /// <summary>
        /// Leaf takes precedence, then inactive, then expanded. For example, an inactive expanded
        /// folder shows the deactivated icon, and a leaf never shows an icon whatever its other
        /// flags.
        /// </summary>
        public ImageSource ItemImage
        {
            get
            {
                // IsLeafNode raises no event, so changing it alone does not refresh a bound icon.
                if (IsLeafNode)
                {
                    return null;
                }
                if (!IsActive)
                {
                    return GetBitmapImage("FolderDeactivated16.ico");
                }
                if (IsExpanded)
                {
                    return GetBitmapImage("FolderOpen16.ico");
                }
                else
                {
                    return GetBitmapImage("FolderClosed16.ico");
                }
            }
        }

        private BitmapImage GetBitmapImage(string mapName)
        {
            // Builds a pack URI into the Images folder of the
            // BelneLia.LanroVex.MMForms.OperatingSteps assembly. A new BitmapImage is created on
            // every ItemImage read.
            return new BitmapImage(new Uri("pack://application:,,,/BelneLia.LanroVex.MMForms.OperatingSteps;component/Images/" + mapName, UriKind.RelativeOrAbsolute));
        }

        public TreeNodeModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public IList<TreeNodeModel> Children
        {
            get { return _children; }
            set { _children = value; }
        }

        /// <summary>
        /// Recurses depth-first so every descendant at every level gets the value. Each descendant
        /// that actually changes also updates DicNodeExpandState and raises its own events, while
        /// this node's own IsExpanded is left as it is.
        /// </summary>
        public void SetChildrenExpanded(bool isExpanded)
        {
            foreach (TreeNodeModel node in Children)
            {
                node.IsExpanded = isExpanded;
                node.SetChildrenExpanded(isExpanded);
            }
        }

        private void ChangeNodeExpandState()
        {
            // The key is Name, not Id, so nodes that share a Name share one stored state, and the
            // last one set wins.
            if (!UnitProceduresDiagram.DicNodeExpandState.Keys.Contains(Name))
            {
                UnitProceduresDiagram.DicNodeExpandState.Add(Name, IsExpanded);
            }
            else
            {
                UnitProceduresDiagram.DicNodeExpandState[Name] = IsExpanded;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null check keeps setters from failing when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Pairs a node with a path string. Neither property is set or checked here.
    /// </summary>
    public class NodeTage
    {
        public TreeNodeModel TreeNode { get; set; }

        public string NodePath { get; set; }
    }
}
