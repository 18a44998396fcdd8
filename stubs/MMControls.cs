// Stand-in for the host program's WPF tab pages and controls (BelneLia.LanroVex.MMControls) and
// for the record list of the commercial data grid (Infragistics.Windows.DataPresenter) behind
// MMScrollArea. Each control derives from the nearest WPF control and adds what the XAML binds.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Unity;

namespace BelneLia.LanroVex.MMControls
{
    public interface IUnityContainerHost
    {
        IUnityContainer UnityContainer { get; }
    }

    /// <summary>
    /// Setting ViewModelType creates the view model and makes it the DataContext. The host hands
    /// the container to the page, which passes it on and then sets the view model's View.
    /// </summary>
    public class MMTabTemplate : UserControl, IUnityContainerHost
    {
        private Type _viewModelType;

        public MMTabTemplate()
        {
            Unloaded += (sender, e) => ViewModel.OnViewClosed();
        }

        public Type ViewModelType
        {
            get { return _viewModelType; }
            set
            {
                _viewModelType = value;
                ViewModel = (MMTabPageViewModel)Activator.CreateInstance(value);
                DataContext = ViewModel;
            }
        }

        public MMTabPageViewModel ViewModel { get; private set; }

        public IUnityContainer UnityContainer
        {
            get { return ViewModel.UnityContainer; }
            set
            {
                ViewModel.UnityContainer = value;
                ViewModel.View = this;
            }
        }
    }

    public class MMTabPagePastable : MMTabTemplate
    {
        public virtual bool OnRibbonCanPaste()
        {
            return ViewModel.CanPasteVariable();
        }

        public virtual bool OnRibbonPaste()
        {
            return ViewModel.PasteVariable(ClipboardHelper.ParseCxsPathFromAsiFormat(
                ClipboardHelper.GetAsiFormatTextFromClipboard() ?? string.Empty, ViewModel.ResolvedCxsProvider.Case.CaseFullFilePath, int.MaxValue));
        }
    }

    public class MMTabStrip : TabControl
    {
    }

    public class MMCmdButton : Button
    {
    }

    public class MMVariableEdit : TextBox
    {
    }

    public class MMCheckBox : CheckBox
    {
    }

    public class MMOptionGroup : ContentControl
    {
    }

    /// <summary>Checked while SelectedValue equals its Value; checking it sets SelectedValue.</summary>
    public class MMOptionButton : RadioButton
    {
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(MMOptionButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MMOptionButton)d).IsChecked = Equals(e.NewValue, ((MMOptionButton)d).Value)));

        public object Value { get; set; }

        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            SelectedValue = Value;
        }
    }

    /// <summary>
    /// A list of rows; SelectedRowIndexes and SelectedRecordsCount follow the selection both ways.
    /// </summary>
    public class MMScrollArea : ListBox
    {
        public static readonly DependencyProperty SelectedRowIndexesProperty = DependencyProperty.Register("SelectedRowIndexes", typeof(ObservableCollection<int>), typeof(MMScrollArea),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MMScrollArea)d).Select(e.NewValue as ObservableCollection<int>)));

        public static readonly DependencyProperty SelectedRecordsCountProperty = DependencyProperty.Register("SelectedRecordsCount", typeof(int), typeof(MMScrollArea),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private bool _selecting;

        public MMScrollArea()
        {
            SelectionMode = SelectionMode.Extended;
            DataGrid = new XamDataGrid(Items);
        }

        public XamDataGrid DataGrid { get; private set; }

        public ObservableCollection<int> SelectedRowIndexes
        {
            get { return (ObservableCollection<int>)GetValue(SelectedRowIndexesProperty); }
            set { SetValue(SelectedRowIndexesProperty, value); }
        }

        public int SelectedRecordsCount
        {
            get { return (int)GetValue(SelectedRecordsCountProperty); }
            set { SetValue(SelectedRecordsCountProperty, value); }
        }

        private void Select(ObservableCollection<int> indexes)
        {
            if (_selecting)
            {
                return;
            }
            _selecting = true;
            SelectedItems.Clear();
            foreach (int index in (indexes ?? new ObservableCollection<int>()).Where(i => i >= 0 && i < Items.Count))
            {
                SelectedItems.Add(Items[index]);
            }
            _selecting = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_selecting)
            {
                _selecting = true;
                SelectedRowIndexes = new ObservableCollection<int>(SelectedItems.Cast<object>().Select(i => Items.IndexOf(i)).OrderBy(i => i));
                SelectedRecordsCount = SelectedItems.Count;
                _selecting = false;
            }
        }
    }
}

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>The grid's records: the items of its scroll area, in the order shown.</summary>
    public class XamDataGrid
    {
        public XamDataGrid(IList items)
        {
            RecordManager = new RecordManager { Sorted = new DataRecordCollection(items) };
        }

        public RecordManager RecordManager { get; private set; }
    }

    public class RecordManager
    {
        public DataRecordCollection Sorted { get; internal set; }
    }

    public class DataRecordCollection
    {
        private readonly IList _items;

        public DataRecordCollection(IList items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public DataRecord this[int index]
        {
            get { return new DataRecord { DataItem = _items[index] }; }
        }
    }

    public class DataRecord
    {
        public object DataItem { get; internal set; }
    }
}
