// Stand-in for the host program's view-model framework (BelneLia.AspenCxs.CxsViewModel): the
// metadata that declared properties carry, the data objects GetValue returns, and the command.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace BelneLia.AspenCxs.CxsViewModel
{
    public enum CxvVariableTypeCode
    {
        ExternalRestrictedName,
        CTLIST,
        OPERSET_INPUT,
        UNITS
    }

    public enum CxvLogicalOperator
    {
        And,
        Equal,
        NotEqual,
        IsNotEqual,
        GreaterThan,
        IsObjectContained
    }

    public class CxvLogicalTest : CxvPropertyMetadata
    {
        public string DataAttribute { get; set; }
        public string PropertyPath { get; set; }
        public CxvLogicalOperator? Operator { get; set; }
        public object Value { get; set; }
    }

    public class CxvPropertyMetadata
    {
        public string DataPath { get; set; }
        public CxvLogicalTest IsEnabledCondition { get; set; }
        public CxvLogicalTest IsVisibleCondition { get; set; }
    }

    public class CxvVariableProperty : CxvPropertyMetadata
    {
        public CxvVariableTypeCode? ExposeAs { get; set; }
        public CxsDisplayedCase? DisplayedCase { get; set; }
        public bool? IsEntered { get; set; }
        public bool? IsReadOnly { get; set; }
        public bool? IsCalculated { get; set; }
        public bool? HideUnitWhenNullValueAndDisabled { get; set; }
        public bool? AllowNew { get; set; }
    }

    public class CxvBooleanProperty : CxvPropertyMetadata
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }
        public bool? DefaultValue { get; set; }
    }

    public class CxvChildCountIndexBasis
    {
        public string DataPath { get; set; }
        public string Name { get; set; }
        public bool UseChildId { get; set; }
        public bool? ProxyRow { get; set; }
    }

    public class CxvVectorProperty : CxvPropertyMetadata
    {
        public CxvChildCountIndexBasis IndexBasis { get; set; }
        public Type ItemType { get; set; }
        public bool? AllowCollectionChange { get; set; }
    }

    /// <summary>A logical property is a test itself, or its Tests joined by Operator.</summary>
    public class CxvLogicalProperty : CxvLogicalTest
    {
        public CxvLogicalProperty()
        {
            Tests = new Collection<CxvLogicalTest>();
        }

        public Collection<CxvLogicalTest> Tests { get; private set; }
    }

    public class CxvCmdButtonProperty : CxvPropertyMetadata
    {
    }

    public class CxvTabItemProperty : CxvPropertyMetadata
    {
        public CxvTabItemProperty()
        {
            CompleteDataPaths = new Collection<string>();
            EnteredDataPaths = new Collection<string>();
        }

        public Collection<string> CompleteDataPaths { get; private set; }
        public Collection<string> EnteredDataPaths { get; private set; }
    }

    public class CxvMultiMapVariable
    {
        public string Name { get; set; }
        public string DataPath { get; set; }
    }

    public class CxvMultiMapValue
    {
        public string Variable { get; set; }
        public object Value { get; set; }
    }

    public class CxvMultiMapOption
    {
        public CxvMultiMapOption()
        {
            Values = new Collection<CxvMultiMapValue>();
        }

        public string Display { get; set; }
        public string Value { get; set; }
        public Collection<CxvMultiMapValue> Values { get; private set; }
    }

    public class CxvMultiMapProperty : CxvPropertyMetadata
    {
        public CxvMultiMapProperty()
        {
            Variables = new Collection<CxvMultiMapVariable>();
            Options = new Collection<CxvMultiMapOption>();
        }

        public Collection<CxvMultiMapVariable> Variables { get; private set; }
        public Collection<CxvMultiMapOption> Options { get; private set; }
    }

    /// <summary>
    /// With a can-execute path, CanExecute is the bool found there; without one, true.
    /// </summary>
    public class CxvDelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly CxvViewModel _viewModel;
        private readonly string _canExecutePath;

        public CxvDelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public CxvDelegateCommand(Action<T> execute, CxvViewModel viewModel, string canExecutePath)
        {
            _execute = execute;
            _viewModel = viewModel;
            _canExecutePath = canExecutePath;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecutePath == null || true.Equals(_viewModel.ResolveViewPropertyPath(_canExecutePath));
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public void ResetCanExecuteValue()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// What GetValue returns for a declared property: Value reads and writes the data, IsEnabled
    /// follows the declared condition.
    /// </summary>
    public class CxvPropertyData : INotifyPropertyChanged
    {
        private readonly CxvViewModel _owner;
        private readonly CxvPropertyMetadata _metadata;

        public CxvPropertyData(CxvViewModel owner, CxvPropertyMetadata metadata)
        {
            _owner = owner;
            _metadata = metadata;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled
        {
            get { return _owner.Evaluate(_metadata.IsEnabledCondition); }
        }

        private string Attribute
        {
            get
            {
                CxvVariableProperty variable = _metadata as CxvVariableProperty;
                return variable != null && (variable.ExposeAs == CxvVariableTypeCode.ExternalRestrictedName
                    || variable.ExposeAs == CxvVariableTypeCode.OPERSET_INPUT || variable.ExposeAs == CxvVariableTypeCode.CTLIST)
                    ? CxsVariable.IdAttribute : CxsVariable.ValueAttribute;
            }
        }

        public virtual object Value
        {
            get
            {
                CxvMultiMapProperty multiMap = _metadata as CxvMultiMapProperty;
                if (multiMap != null)
                {
                    CxvMultiMapOption option = multiMap.Options.FirstOrDefault(o => o.Values.All(v =>
                        Equals(CxsConverter.ValueToString(v.Value), CxsConverter.ValueToString(_owner.ExpandDataPathAndGet(DataPathOf(multiMap, v), CxsVariable.ValueAttribute)))));
                    return option == null ? null : option.Value;
                }
                object value = _owner.ExpandDataPathAndGet(_metadata.DataPath, Attribute);
                CxvBooleanProperty boolean = _metadata as CxvBooleanProperty;
                if (boolean != null)
                {
                    string text = CxsConverter.ValueToString(value);
                    return text == CxsConverter.ValueToString(boolean.TrueValue) ? true
                        : text == CxsConverter.ValueToString(boolean.FalseValue) ? false : boolean.DefaultValue;
                }
                return value;
            }
            set
            {
                SubPropertyDataChangingEventArgs args = new SubPropertyDataChangingEventArgs { Property = _metadata, SubPropertyName = "Value", NewValue = value };
                _owner.OnSubPropertyDataChanging(args);
                if (args.Cancel)
                {
                    return;
                }
                CxvMultiMapProperty multiMap = _metadata as CxvMultiMapProperty;
                CxvBooleanProperty boolean = _metadata as CxvBooleanProperty;
                if (multiMap != null)
                {
                    foreach (CxvMultiMapValue mapValue in multiMap.Options.First(o => o.Value == (string)value).Values)
                    {
                        _owner.ExpandDataPathAndSet(DataPathOf(multiMap, mapValue), CxsVariable.ValueAttribute, mapValue.Value);
                    }
                }
                else
                {
                    _owner.ExpandDataPathAndSet(_metadata.DataPath, Attribute, boolean == null ? value : true.Equals(value) ? boolean.TrueValue : boolean.FalseValue);
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        private static string DataPathOf(CxvMultiMapProperty multiMap, CxvMultiMapValue value)
        {
            return multiMap.Variables.First(v => v.Name == value.Variable).DataPath;
        }
    }

    public class CxvLogicalPropertyData : CxvPropertyData
    {
        private readonly CxvViewModel _owner;
        private readonly CxvLogicalProperty _logical;

        public CxvLogicalPropertyData(CxvViewModel owner, CxvLogicalProperty logical)
            : base(owner, logical)
        {
            _owner = owner;
            _logical = logical;
        }

        public override object Value
        {
            get { return _owner.Evaluate(_logical); }
        }
    }

}

namespace BelneLia.AspenCxs.CxsViewModel.ViewData
{
    public class CxvManualVariableData
    {
        public bool IsReadOnly { get; set; }
        public object Value { get; set; }
        public bool IsCalculated { get; set; }
    }
}
