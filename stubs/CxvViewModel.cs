// Stand-in for the host program's view-model framework (BelneLia.AspenCxs.CxsViewModel): view
// models with parameters, data paths, watches and declared properties read from the case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace BelneLia.AspenCxs.CxsViewModel
{
    /// <summary>The case a view model reads, and the watches on its reads.</summary>
    public class CxsProvider
    {
        private static readonly Dictionary<string, double> HoursPerUnit = new Dictionary<string, double>
        {
            { "sec", 1.0 / 3600 }, { "min", 1.0 / 60 }, { "hr", 1 }, { "day", 24 }
        };

        internal readonly List<CxvPropertyWatch> Watches = new List<CxvPropertyWatch>();

        public CxsProvider(CxsCase cxsCase)
        {
            Case = cxsCase;
        }

        public CxsCase Case { get; private set; }

        /// <summary>Reads an attribute; a time value is converted to the time unit asked for.</summary>
        internal object Get(string path, string attribute, string uom)
        {
            object value = Case.BatchGet(path, attribute);
            string storedUom = CxsConverter.ValueToString(Case.BatchGet(path, CxsVariable.UomAttribute));
            double? number = CxsConverter.ValueToDouble(value);
            if (uom != null && storedUom != null && number.HasValue && HoursPerUnit.ContainsKey(uom) && HoursPerUnit.ContainsKey(storedUom))
            {
                return number.Value * HoursPerUnit[storedUom] / HoursPerUnit[uom];
            }
            return value;
        }

        public void UpdateDataCache()
        {
            UpdateDataCache(null);
        }

        /// <summary>Raises each watch one of whose reads (under path, if given) now gives another value.</summary>
        public void UpdateDataCache(string path)
        {
            foreach (CxvPropertyWatch watch in Watches.ToList())
            {
                if (watch.Reads.Any(r => (path == null || r.Path.StartsWith(path)) && !SameValue(r.Value, Get(r.Path, r.Attribute, r.Uom))))
                {
                    watch.RaiseDependencyChanged();
                }
            }
        }

        private static bool SameValue(object a, object b)
        {
            string[] first = CxsConverter.ValueToStringArray(a);
            string[] second = CxsConverter.ValueToStringArray(b);
            return first == null ? second == null : second != null && first.SequenceEqual(second);
        }
    }

    public class CxvPropertyWatch
    {
        internal class Read
        {
            public string Path;
            public string Attribute;
            public string Uom;
            public object Value;
        }

        internal readonly List<Read> Reads = new List<Read>();

        public event EventHandler PropertyDependencyChanged;

        public bool IsEmpty
        {
            get { return Reads.Count == 0; }
        }

        public void Clear()
        {
            Reads.Clear();
        }

        internal void Record(CxsProvider provider, Read read)
        {
            Reads.Add(read);
            if (!provider.Watches.Contains(this))
            {
                provider.Watches.Add(this);
            }
        }

        internal void RaiseDependencyChanged()
        {
            if (PropertyDependencyChanged != null)
            {
                PropertyDependencyChanged(this, EventArgs.Empty);
            }
        }
    }

    public class CxvParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class CxvPropertyDeclaration
    {
        public string Name { get; private set; }
        public CxvPropertyMetadata Metadata { get; private set; }

        public static CxvPropertyDeclaration Register(string name, Type ownerType, CxvPropertyMetadata metadata)
        {
            return new CxvPropertyDeclaration { Name = name, Metadata = metadata };
        }
    }

    public class SubPropertyDataChangingEventArgs : EventArgs
    {
        public CxvPropertyMetadata Property { get; set; }
        public string SubPropertyName { get; set; }
        public object NewValue { get; set; }
        public bool Cancel { get; set; }
    }

    public class CxvViewModel : INotifyPropertyChanged
    {
        private CxsProvider _provider;
        private bool _updated;

        public CxvViewModel()
        {
            Parameters = new Collection<CxvParameter>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Collection<CxvParameter> Parameters { get; private set; }

        public CxvViewModel Parent { get; set; }

        public CxsProvider ResolvedCxsProvider
        {
            get { return _provider ?? (Parent == null ? null : Parent.ResolvedCxsProvider); }
            set { _provider = value; }
        }

        public bool IsInitialUpdate { get; private set; }

        /// <summary>What the host calls when the page opens and after the data changed.</summary>
        public void UpdateData()
        {
            IsInitialUpdate = !_updated;
            _updated = true;
            OnUpdateData();
        }

        protected virtual void OnUpdateData()
        {
            OnPropertyChanged(null);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected internal virtual void OnSubPropertyDataChanging(SubPropertyDataChangingEventArgs args)
        {
        }

        public virtual void Unload()
        {
        }

        public virtual bool CanPasteVariable()
        {
            return true;
        }

        public virtual bool PasteVariable(IEnumerable<string> paths)
        {
            return false;
        }

        public object ResolveParameter(string name, CxvPropertyWatch watch = null)
        {
            CxvParameter parameter = Parameters.FirstOrDefault(p => p.Name == name);
            return parameter != null ? parameter.Value : Parent == null ? null : Parent.ResolveParameter(name);
        }

        public string ExpandDataPath(string path, CxvPropertyWatch watch = null)
        {
            if (path == null || !path.Contains("@"))
            {
                return path;
            }
            List<string> segments = new List<string>();
            foreach (string segment in path.Split('.'))
            {
                if (segment == "@parent")
                {
                    segments.RemoveAt(segments.Count - 1);
                }
                else if (segment.StartsWith("@"))
                {
                    segments.AddRange((CxsConverter.ValueToString(ResolveParameter(segment.Substring(1))) ?? string.Empty).Split('.'));
                }
                else
                {
                    segments.Add(segment);
                }
            }
            return string.Join(".", segments);
        }

        public object ExpandDataPathAndGet(string path, string attribute, string uom = null, CxvPropertyWatch watch = null)
        {
            string expanded = ExpandDataPath(path);
            object value = ResolvedCxsProvider.Get(expanded, attribute, uom);
            if (watch != null)
            {
                watch.Record(ResolvedCxsProvider, new CxvPropertyWatch.Read { Path = expanded, Attribute = attribute, Uom = uom, Value = value });
            }
            return value;
        }

        public void ExpandDataPathAndSet(string path, string attribute, object value)
        {
            ResolvedCxsProvider.Case.BatchSet(ExpandDataPath(path), attribute, value);
        }

        /// <summary>Property a of this view model, then its member b, for the path "a.b".</summary>
        public object ResolveViewPropertyPath(string path, CxvPropertyWatch watch = null)
        {
            object current = this;
            foreach (string name in path.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                var property = current.GetType().GetProperty(name);
                current = property == null ? null : property.GetValue(current, null);
            }
            return current;
        }

        public object GetValue(CxvPropertyDeclaration declaration)
        {
            CxvVectorProperty vector = declaration.Metadata as CxvVectorProperty;
            if (vector != null)
            {
                return GetRows(vector);
            }
            CxvLogicalProperty logical = declaration.Metadata as CxvLogicalProperty;
            if (logical != null)
            {
                return new CxvLogicalPropertyData(this, logical);
            }
            return new CxvPropertyData(this, declaration.Metadata);
        }

        private IList GetRows(CxvVectorProperty vector)
        {
            CxvChildCountIndexBasis basis = vector.IndexBasis;
            string[] ids = CxsConverter.ValueToStringArray(ExpandDataPathAndGet(basis.DataPath, CxsVariable.ChildIdsAttribute)) ?? new string[0];
            List<string> indexes = ids.Select((id, i) => basis.UseChildId ? id : "#" + i).ToList();
            if (basis.ProxyRow == true)
            {
                indexes.Add("#" + ids.Length);
            }
            List<object> rows = new List<object>();
            foreach (string index in indexes)
            {
                CxvViewModel row = (CxvViewModel)Activator.CreateInstance(vector.ItemType);
                row.Parent = this;
                row.Parameters.Add(new CxvParameter { Name = basis.Name, Value = index });
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>Evaluates a condition: null holds; a logical property with tests joins them.</summary>
        internal bool Evaluate(CxvLogicalTest test)
        {
            CxvLogicalProperty logical = test as CxvLogicalProperty;
            if (logical != null && logical.Tests.Count > 0)
            {
                return logical.Operator == CxvLogicalOperator.And ? logical.Tests.All(Evaluate) : logical.Tests.Any(Evaluate);
            }
            if (test == null)
            {
                return true;
            }
            if (test.Operator == CxvLogicalOperator.IsObjectContained)
            {
                return ExpandDataPathAndGet(test.DataPath, CxsVariable.IdAttribute) != null;
            }
            object value = test.PropertyPath != null
                ? ResolveViewPropertyPath(test.PropertyPath)
                : ExpandDataPathAndGet(test.DataPath, test.DataAttribute ?? CxsVariable.ValueAttribute);
            string text = CxsConverter.ValueToString(value) ?? string.Empty;
            string expected = CxsConverter.ValueToString(test.Value) ?? string.Empty;
            switch (test.Operator)
            {
                case CxvLogicalOperator.Equal:
                    return text == expected;
                case CxvLogicalOperator.NotEqual:
                case CxvLogicalOperator.IsNotEqual:
                    return text != expected;
                case CxvLogicalOperator.GreaterThan:
                    return CxsConverter.ValueToDouble(value) > CxsConverter.ValueToDouble(test.Value);
                default:
                    return text != string.Empty && text != "0" && text != "NO" && !false.Equals(value);
            }
        }
    }
}
