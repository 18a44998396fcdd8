// Stand-in for the host program's case data library (BelneLia.AspenCxs): an in-memory tree of
// nodes, addressed by dotted paths, and the value converters that src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace BelneLia.AspenCxs
{
    public enum CxsDisplayedCase
    {
        Mixed
    }

    public static class CxsVariable
    {
        public const string ChildIdsAttribute = "child_ids";
        public const string IdAttribute = "id";
        public const string ValueAttribute = "value";
        public const string UserEnteredAttribute = "user_entered";
        public const string UomAttribute = "uom";
    }

    /// <summary>
    /// A path is segments joined by '.'; a segment is a child's id, or "#n" for the n-th child.
    /// </summary>
    public class CxsCase
    {
        private class Node
        {
            public string Id;
            public Node Parent;
            public readonly List<Node> Children = new List<Node>();
            public readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();

            public string ReadId()
            {
                return Id ?? "#" + Parent.Children.IndexOf(this);
            }

            public Node Child(string segment, bool create)
            {
                int index;
                Node child = segment.StartsWith("#") && int.TryParse(segment.Substring(1), out index)
                    ? (index < Children.Count ? Children[index] : null)
                    : Children.FirstOrDefault(c => c.ReadId() == segment);
                if (child == null && create)
                {
                    child = new Node { Parent = this, Id = segment.StartsWith("#") ? null : segment };
                    Children.Add(child);
                }
                return child;
            }
        }

        private readonly Node _root = new Node();

        public string CaseFullFilePath { get; set; }

        private Node Find(string path, bool create)
        {
            Node node = _root;
            foreach (string segment in (path ?? string.Empty).Split('.'))
            {
                node = node == null ? null : node.Child(segment, create);
            }
            return node;
        }

        public object BatchGet(string path, string attribute)
        {
            Node node = Find(path, false);
            if (node == null)
            {
                return null;
            }
            switch (attribute)
            {
                case CxsVariable.IdAttribute:
                    return node.ReadId();
                case CxsVariable.ChildIdsAttribute:
                    return node.Children.Select(c => c.ReadId()).ToArray();
                case "child_count":
                    return node.Children.Count;
            }
            object value;
            return node.Attributes.TryGetValue(attribute, out value) ? value : null;
        }

        public void BatchSet(string path, string attribute, object value)
        {
            BatchSet(path, attribute, null, value);
        }

        public void BatchSet(string path, string attribute, string uom, object value)
        {
            Node node = Find(path, true);
            if (attribute == CxsVariable.IdAttribute)
            {
                node.Id = CxsConverter.ValueToString(value);
                return;
            }
            node.Attributes[attribute] = value;
            if (attribute == CxsVariable.ValueAttribute)
            {
                node.Attributes[CxsVariable.UserEnteredAttribute] = true;
                if (uom != null)
                {
                    node.Attributes[CxsVariable.UomAttribute] = uom;
                }
            }
        }

        /// <summary>Inserts an unnamed child at index (appends past the end).</summary>
        public void InsertChild(string path, int index)
        {
            Node parent = Find(path, true);
            parent.Children.Insert(Math.Min(index, parent.Children.Count), new Node { Parent = parent });
        }

        public void RemoveChild(string path, int index)
        {
            Node parent = Find(path, false);
            if (parent != null && index >= 0 && index < parent.Children.Count)
            {
                parent.Children.RemoveAt(index);
            }
        }

        public void MoveChild(string path, int index, int newIndex)
        {
            Node parent = Find(path, false);
            Node child = parent.Children[index];
            parent.Children.RemoveAt(index);
            parent.Children.Insert(newIndex, child);
        }
    }

    /// <summary>
    /// Converters for the values the case returns; each is also an extension method on object.
    /// </summary>
    public static class CxsConverter
    {
        public static string ValueToString(this object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static int? ValueToInt32(this object value)
        {
            int result;
            return int.TryParse(ValueToString(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }

        public static double? ValueToDouble(this object value)
        {
            double result;
            return double.TryParse(ValueToString(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : (double?)null;
        }

        public static bool? ValueToBoolean(this object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            bool result;
            return bool.TryParse(ValueToString(value), out result) ? result : (bool?)null;
        }

        public static Collection<string> ValueToStringCollection(this object value)
        {
            string[] array = ValueToStringArray(value);
            return array == null ? null : new Collection<string>(array.ToList());
        }

        public static string[] ValueToStringArray(this object value)
        {
            if (value == null)
            {
                return null;
            }
            IEnumerable items = value is string ? new[] { value } : value as IEnumerable;
            return items == null ? new[] { ValueToString(value) } : items.Cast<object>().Select(ValueToString).ToArray();
        }
    }
}
