// Stand-in for the host program's tab-page view models (BelneLia.LanroVex.MMControls): the
// container, child editing, the host's dialogs and navigation, and the clipboard.
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using Unity;

namespace BelneLia.LanroVex.MMControls
{
    public class MMViewModel : CxvViewModel
    {
        private IUnityContainer _unityContainer;
        private Action<string> _findVariablesDialog;

        public IUnityContainer UnityContainer
        {
            get { return _unityContainer ?? (Parent is MMViewModel ? ((MMViewModel)Parent).UnityContainer : null); }
            set { _unityContainer = value; }
        }

        /// <summary>
        /// The user's choice in the host's variable search dialog: it gets the dialog's data path.
        /// Unset (here and on the parents), the dialog is cancelled.
        /// </summary>
        public Action<string> FindVariablesDialog
        {
            get { return _findVariablesDialog ?? (Parent is MMViewModel ? ((MMViewModel)Parent).FindVariablesDialog : null); }
            set { _findVariablesDialog = value; }
        }

        /// <summary>Where the host was last sent (GoToNode, GoToChild), and on which tab.</summary>
        public string GoToTarget { get; private set; }

        public string GoToTab { get; private set; }

        public void AddChild(string path, int index)
        {
            ResolvedCxsProvider.Case.InsertChild(ExpandDataPath(path), index);
        }

        public void DeleteChild(string path, int index)
        {
            ResolvedCxsProvider.Case.RemoveChild(ExpandDataPath(path), index);
        }

        public void DeleteChildren(string path, IEnumerable<string> ids, bool confirm = false)
        {
            foreach (string id in ids.ToList())
            {
                string[] children = CxsConverter.ValueToStringArray(ExpandDataPathAndGet(path, CxsVariable.ChildIdsAttribute)) ?? new string[0];
                DeleteChild(path, Array.IndexOf(children, id));
            }
        }

        public void MoveChild(string path, int index, int newIndex)
        {
            ResolvedCxsProvider.Case.MoveChild(ExpandDataPath(path), index, newIndex);
        }

        /// <summary>The host's new-child dialog: appends a child under the first free default name.</summary>
        public void ShowAddChildDialog(string path, out string id, bool select)
        {
            string[] children = CxsConverter.ValueToStringArray(ExpandDataPathAndGet(path, CxsVariable.ChildIdsAttribute)) ?? new string[0];
            int number = 1;
            while (children.Contains("NEW" + number))
            {
                number++;
            }
            id = "NEW" + number;
            ExpandDataPathAndSet(string.Format("{0}.#{1}", path, children.Length), CxsVariable.IdAttribute, id);
        }

        public void FindVariables(string dialogPath, bool select, bool multiple = false)
        {
            if (FindVariablesDialog != null)
            {
                FindVariablesDialog(ExpandDataPath(dialogPath));
            }
        }

        public void GoToNode(string path, string tabName, bool useNewTab)
        {
            GoToTarget = path;
            GoToTab = tabName;
        }

        public void GoToChild(object child, string tabName)
        {
            GoToNode(CxsConverter.ValueToString(child), tabName, false);
        }

        public void UpdateDisplay(object data)
        {
            OnPropertyChanged(null);
        }

        public void UpdateAll()
        {
            ResolvedCxsProvider.UpdateDataCache();
            UpdateData();
        }
    }

    public class MMTabPageViewModel : MMViewModel
    {
        private object _view;

        /// <summary>The page that shows this view model.</summary>
        public object View
        {
            get { return _view; }
            set
            {
                _view = value;
                OnViewChanged();
            }
        }

        protected virtual void OnViewChanged()
        {
        }

        public virtual void OnViewClosed()
        {
        }
    }

    public class MMBatchProcessTabPageViewModel : MMTabPageViewModel
    {
        public void ResolveUpdateParameter(string name, object value)
        {
            CxvParameter parameter = Parameters.FirstOrDefault(p => p.Name == name);
            if (parameter == null)
            {
                Parameters.Add(new CxvParameter { Name = name, Value = value });
            }
            else
            {
                parameter.Value = value;
            }
        }
    }

    /// <summary>The clipboard, kept in memory.</summary>
    public static class ClipboardHelper
    {
        public static string Text { get; set; }

        public static string GetAsiFormatTextFromClipboard()
        {
            return Text;
        }

        public static IList<string> ParseCxsPathFromAsiFormat(string text, string caseFile, int max)
        {
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Take(max).ToList();
        }
    }
}

namespace BelneLia.LanroVex.MMControls.ViewModelExtensions
{
    public enum VarAcessType
    {
        Read,
        MMPathType
    }

    public static class MMViewModelExtensions
    {
        /// <summary>The paths given to SMVariableAccessingParse, in order.</summary>
        public static readonly List<string> ParsedPaths = new List<string>();

        public static void SMVariableAccessingParse(this MMViewModel viewModel, string path, VarAcessType accessType, ref bool success)
        {
            ParsedPaths.Add(path);
            success = true;
        }
    }
}
