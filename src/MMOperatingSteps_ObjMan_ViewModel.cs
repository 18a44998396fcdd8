/*
 * Drives a grid whose row templates read a name, description and active flag under @main.@y, while
 * the commands add, delete, duplicate or open children through the base view-model helpers.
 * Selection arrives as SelectedRowIndexes, which GetSelectedIds, DoesSelectedRecordExist and
 * cmdDuplicate_CommandExecute map to rows of grdColumns_GridData by position. Nothing in this
 * class sets AllSelectedRecordsCount; each change to it re-raises its dependent properties and
 * re-evaluates whether Duplicate can run. Paste works on a four-path clipboard entry:
 * CanPasteVariable checks its shape, and PasteVariable appends a child with a new unique id and
 * the copied description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.MMControls;
using Infragistics.Windows.DataPresenter;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
	public class MMOperatingSteps_ObjMan_ViewModel : MMBatchProcessTabPageViewModel
	{
		private int _allSelectedRecordsCount;

		private string _unitProceduresCxsPath;

		private ICommand _cmdDuplicate_Command;

		private ICommand _cmdAdd_Command;

		private ICommand _cmdDelete_Command;

		private ICommand _cmdView_Command;

		/// <summary>
		/// Starts as an empty collection, so reading the selection before anything assigns it
		/// yields no rows rather than null.
		/// </summary>
		private ObservableCollection<int> _SelectedRowIndexes = new ObservableCollection<int>();

		public static readonly CxvPropertyDeclaration grdColumns_GridData_Property = CxvPropertyDeclaration.Register("grdColumns_GridData", typeof(MMOperatingSteps_ObjMan_ViewModel), new CxvVectorProperty
		{
			ItemType = typeof(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate),
			IndexBasis = new CxvChildCountIndexBasis
			{
				DataPath = "@main",
				UseChildId = false,
				Name = "y",
				ProxyRow = false
			},
			AllowCollectionChange = true
		});

		/// <summary>
		/// Returned as object; the code here casts it to IList and indexes it by the positions held
		/// in SelectedRowIndexes.
		/// </summary>
		public object grdColumns_GridData
		{
			get
			{
				return base.GetValue(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_Property);
			}
		}

		public int AllSelectedRecordsCount
		{
			get
			{
				return this._allSelectedRecordsCount;
			}
			set
			{
				// Only a real change notifies, so writing the same count again does not
				// re-evaluate the Duplicate command.
				if (value != this._allSelectedRecordsCount)
				{
					this._allSelectedRecordsCount = value;
					this.OnAllSelectedRecordsCountChanged();
				}
			}
		}

		public event EventHandler AllSelectedRecordsCountChanged;

		/// <summary>
		/// Raises the public event first, then property notifications, including
		/// DoesSelectedRecordExist, which is computed and has no setter of its own to raise it.
		/// </summary>
		private void OnAllSelectedRecordsCountChanged()
		{
			if (this.AllSelectedRecordsCountChanged != null)
			{
				this.AllSelectedRecordsCountChanged(this, EventArgs.Empty);
			}
			base.OnPropertyChanged("AllSelectedRecordsCount");
			base.OnPropertyChanged("DoesSelectedRecordExist");
			// The Duplicate command's can-execute rule tests AllSelectedRecordsCount == 1, so its
			// cached value is reset here; a command not of type CxvDelegateCommand<object> is left
			// alone.
			CxvDelegateCommand<object> duplicateCommand = this.cmdDuplicate_Command as CxvDelegateCommand<object>;
			if (duplicateCommand != null)
			{
				duplicateCommand.ResetCanExecuteValue();
			}
		}

		public string UnitProceduresCxsPath
		{
			get
			{
				// Before OnUpdateData's initial pass, or after being set to empty, this still
				// returns a usable path.
				if (string.IsNullOrEmpty(this._unitProceduresCxsPath))
				{
					return base.ExpandDataPath("@main");
				}
				return this._unitProceduresCxsPath;
			}
			set
			{
				this._unitProceduresCxsPath = value;
				base.OnPropertyChanged("UnitProceduresCxsPath");
			}
		}

		protected override void OnUpdateData()
		{
			// Only the first update captures the path; later updates keep whatever has been set
			// since.
			if (base.IsInitialUpdate)
			{
				this.UnitProceduresCxsPath = base.ExpandDataPath("@main");
			}
			base.OnUpdateData();
		}

		/// <summary>
		/// MMOperatingSteps_ObjMan calls this when its width rises from zero, to feed its tree
		/// view.
		/// </summary>
		public string ReturnDataPath()
		{
			return base.ExpandDataPath("@main");
		}

		/// <summary>
		/// Created once on first read; its can-execute state is tied to
		/// cmdDuplicateCanExecute.Value through the property name string.
		/// </summary>
		public ICommand cmdDuplicate_Command
		{
			get
			{
				if (this._cmdDuplicate_Command == null)
				{
					this._cmdDuplicate_Command = new CxvDelegateCommand<object>(this.cmdDuplicate_CommandExecute, this, MMOperatingSteps_ObjMan_ViewModel.cmdDuplicateCanExecuteProperty.Name + ".Value");
				}
				return this._cmdDuplicate_Command;
			}
		}

		public static CxvPropertyDeclaration cmdDuplicateCanExecuteProperty = CxvPropertyDeclaration.Register("cmdDuplicateCanExecute", typeof(MMOperatingSteps_ObjMan_ViewModel), new CxvLogicalProperty
		{
			Tests = 
			{
				new CxvLogicalTest
				{
					DataPath = "@main",
					DataAttribute = "child_count",
					Operator = CxvLogicalOperator.GreaterThan,
					Value = 0
				},
				new CxvLogicalTest
				{
					PropertyPath = "AllSelectedRecordsCount",
					Operator = CxvLogicalOperator.Equal,
					Value = 1
				}
			},
			Operator = CxvLogicalOperator.And
		});

		public CxvLogicalPropertyData cmdDuplicateCanExecute
		{
			get
			{
				return base.GetValue(MMOperatingSteps_ObjMan_ViewModel.cmdDuplicateCanExecuteProperty) as CxvLogicalPropertyData;
			}
		}

		/// <summary>
		/// True only when exactly one row index is selected and that row's id is non-empty; a
		/// selection of zero or of several rows gives false.
		/// </summary>
		public bool DoesSelectedRecordExist
		{
			get
			{
				IList list = this.grdColumns_GridData as IList;
				if (this.SelectedRowIndexes != null && this.SelectedRowIndexes.Count == 1)
				{
					grdColumns_GridData_ItemTemplate row = list[this.SelectedRowIndexes[0]] as grdColumns_GridData_ItemTemplate;
					if (row != null)
					{
						return !string.IsNullOrEmpty(row.GetId());
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Appends suffix and keeps the result within 8 characters by trimming name. Example: name
		/// COLUMN12 with suffix CP1: 8 &lt; 8 - 3 is false, so the first 5 characters COLUM plus
		/// CP1 give COLUMCP1; name FEED gives FEEDCP1.
		/// </summary>
		private string CreateNewVariableName(string name, string suffix)
		{
			if (name.Length < 8 - suffix.Length)
			{
				return name + suffix;
			}
			return name.Substring(0, 8 - suffix.Length) + suffix;
		}

		/// <summary>
		/// Appends an empty child at index child_count (0 when the conversion yields null), then
		/// duplicates one existing row through DuplicateHelper.
		/// </summary>
		private void cmdDuplicate_CommandExecute(object parameter)
		{
			int childCount = CxsConverter.ValueToInt32(base.ExpandDataPathAndGet("@main", "child_count")) ?? 0;
			base.AddChild(base.ExpandDataPath("@main"), childCount);
			IList list = this.grdColumns_GridData as IList;
			if (list != null)
			{
				grdColumns_GridData_ItemTemplate sourceRow = null;
				// Source row preference: the single selected row if its index is in range, else
				// the first record in the grid's current sort order taken from the view, else the
				// first item of the bound list.
				if (this.SelectedRowIndexes != null && this.SelectedRowIndexes.Count == 1 && list.Count > this.SelectedRowIndexes[0])
				{
					sourceRow = list[this.SelectedRowIndexes[0]] as grdColumns_GridData_ItemTemplate;
				}
				else
				{
					DataRecordCollection dataRecordCollection = (base.View as MMOperatingSteps_ObjMan).grdColumns.DataGrid.RecordManager.Sorted;
					if (dataRecordCollection != null && dataRecordCollection.Count > 0)
					{
						sourceRow = dataRecordCollection[0].DataItem as grdColumns_GridData_ItemTemplate;
					}
					else
					{
						sourceRow = list[0] as grdColumns_GridData_ItemTemplate;
					}
				}
				if (sourceRow != null)
				{
					string id = sourceRow.GetId();
					sourceRow.GetDescription();
					DuplicateHelper duplicateHelper = new DuplicateHelper(base.UnityContainer);
					// The source is addressed by its id under @main; for example, id FEED gives
					// the path expanded from @main.FEED.
					duplicateHelper.DuplicateUnitProcedure(base.ExpandDataPath("@main." + id));
				}
			}
		}

		public ICommand cmdAdd_Command
		{
			get
			{
				if (this._cmdAdd_Command == null)
				{
					// Created once on first read; its can-execute state is tied to
					// cmdAddCanExecute.Value, which tests @main with IsObjectContained against
					// InsertChild.
					this._cmdAdd_Command = new CxvDelegateCommand<object>(this.cmdAdd_CommandExecute, this, MMOperatingSteps_ObjMan_ViewModel.cmdAddCanExecuteProperty.Name + ".Value");
				}
				return this._cmdAdd_Command;
			}
		}

		public CxvLogicalPropertyData cmdAddCanExecute
		{
			get
			{
				return base.GetValue(MMOperatingSteps_ObjMan_ViewModel.cmdAddCanExecuteProperty) as CxvLogicalPropertyData;
			}
		}

		public static CxvPropertyDeclaration cmdAddCanExecuteProperty = CxvPropertyDeclaration.Register("cmdAddCanExecute", typeof(MMOperatingSteps_ObjMan_ViewModel), new CxvLogicalProperty
		{
			DataPath = "@main",
			Operator = CxvLogicalOperator.IsObjectContained,
			Value = "InsertChild"
		});

		private void cmdAdd_CommandExecute(object parameter)
		{
			// The parent path comes from the resolved main parameter converted to a string, not
			// from ExpandDataPath.
			string parentPath = CxsConverter.ValueToString(base.ResolveParameter("main", null));
			string childName;
            base.ShowAddChildDialog(parentPath, out childName, true);
		}

		public bool bInTheMiddleOfcreatingchild;

		/// <summary>
		/// Same steps as cmdAdd_CommandExecute, for callers that do not go through the command.
		/// </summary>
		public void CreateChild()
		{
			string parentPath = CxsConverter.ValueToString(base.ResolveParameter("main", null));
			string childName;
			base.ShowAddChildDialog(parentPath, out childName, true);
		}

		public ICommand cmdDelete_Command
		{
			get
			{
				if (this._cmdDelete_Command == null)
				{
					// Uses the plain DelegateCommand, whose can-execute always returns true,
					// unlike Duplicate and Add, which are tied to logical properties.
					this._cmdDelete_Command = new DelegateCommand<object>(this.cmdDelete_Command_Execute, this.cmdDelete_Command_CanExecute);
				}
				return this._cmdDelete_Command;
			}
		}

		private void cmdDelete_Command_Execute(object args)
		{
			// A non-null argument names a single child id to delete; otherwise the id of every
			// selected row is deleted.
			if (args != null)
			{
				Collection<string> collection = new Collection<string>();
				collection.Add(args as string);
				base.DeleteChildren(base.ExpandDataPath("@main"), collection, false);
				return;
			}
			// GetSelectedIds is lazy, so the ids are read from the grid only as DeleteChildren
			// enumerates them.
			IEnumerable<string> selectedIds = this.GetSelectedIds();
			base.DeleteChildren(base.ExpandDataPath("@main"), selectedIds, false);
		}

		private bool cmdDelete_Command_CanExecute(object parameter)
		{
			return true;
		}

		public ICommand cmdView_Command
		{
			get
			{
				if (this._cmdView_Command == null)
				{
					// Has no can-execute rule; the parameter is passed straight to GoToChild with
					// the Simulation target.
					this._cmdView_Command = new CxvDelegateCommand<object>(this.cmdView_CommandExecuted);
				}
				return this._cmdView_Command;
			}
		}

		private void cmdView_CommandExecuted(object parameter)
		{
			base.GoToChild(parameter, "Simulation");
		}

		public ObservableCollection<int> SelectedRowIndexes
		{
			get
			{
				return this._SelectedRowIndexes;
			}
			set
			{
				this._SelectedRowIndexes = value;
			}
		}

		/// <summary>
		/// Iterator that maps each selected index to its row id and skips indexes outside
		/// 0..Count-1; for example, indexes {0, 5} on a 3-row grid yield only row 0's id.
		/// </summary>
		private IEnumerable<string> GetSelectedIds()
		{
            IList gridData = this.grdColumns_GridData as IList;
			foreach (int rowIndex in this.SelectedRowIndexes)
			{
				if (rowIndex >= 0 && rowIndex < gridData.Count)
				{
					grdColumns_GridData_ItemTemplate row = gridData[rowIndex] as grdColumns_GridData_ItemTemplate;
					yield return row.GetId();
				}
			}
			yield break;
		}

		public override bool CanPasteVariable()
		{
			// Requires the base check, a loaded view and non-empty clipboard text in the Asi
			// format.
			if (base.CanPasteVariable() && base.View != null)
			{
				string asiFormatTextFromClipboard = ClipboardHelper.GetAsiFormatTextFromClipboard();
				if (string.IsNullOrEmpty(asiFormatTextFromClipboard))
				{
					return false;
				}
				try
				{
					// Accepts exactly four parsed paths only: the first, second and fourth must
					// contain Subobjects.Column Internals, the second must also contain
					// Input.CA_DESCRIP and the fourth Input.CA_ACTIVE1, while the third is not
					// inspected. Any exception while parsing gives false.
					IList<string> list = ClipboardHelper.ParseCxsPathFromAsiFormat(asiFormatTextFromClipboard, base.ResolvedCxsProvider.Case.CaseFullFilePath, 1000000);
					return list != null && list.Count == 4 && list[0].Contains("Subobjects.Column Internals") && list[1].Contains("Subobjects.Column Internals") && list[1].Contains("Input.CA_DESCRIP") && list[3].Contains("Subobjects.Column Internals") && list[3].Contains("Input.CA_ACTIVE1");
				}
				catch
				{
				}
			}
			return false;
		}

		public override bool PasteVariable(IEnumerable<string> copyPaths)
		{
			// Expects the same four-path shape that CanPasteVariable checks; any other input is
			// refused before any data changes.
			if (copyPaths == null || copyPaths.Count() != 4)
			{
				return false;
			}
            Collection<string> sources = new Collection<string>();
			foreach (string copyPath in copyPaths)
			{
				// A leading cxs: prefix is stripped so the rest can be expanded as a data path.
				if (copyPath.StartsWith("cxs:"))
				{
					sources.Add(copyPath.Substring(4));
				}
				else
				{
					sources.Add(copyPath);
				}
			}
			// Of the four paths, only the first one's id and the second one's value end up on the
			// new child.
			string sourceId = CxsConverter.ValueToString(base.ExpandDataPathAndGet(sources[0], "id"));
			string description = CxsConverter.ValueToString(base.ExpandDataPathAndGet(sources[1], "value"));
			base.ExpandDataPathAndGet(sources[2], "value");
			base.ExpandDataPathAndGet(sources[3], "value");
			Collection<string> existingIds = CxsConverter.ValueToStringCollection(base.ExpandDataPathAndGet("@main", "child_ids"));
			int childCount = CxsConverter.ValueToInt32(base.ExpandDataPathAndGet("@main", "child_count")) ?? 0;
			// The new child is appended at index childCount, which the #{0} paths below address.
			base.AddChild(base.ExpandDataPath("@main"), childCount);
			string newId = null;
			int copyIndex = 0;
			// Tries the suffixes CP1, CP2 and so on until the trimmed name is not among the
			// existing child ids; with a null id list the first candidate is taken. Example:
			// source FEED with existing FEED and FEEDCP1 gives FEEDCP2.
			do
			{
				newId = this.CreateNewVariableName(sourceId, "CP" + (++copyIndex).ToString());
			}
			while (existingIds != null && existingIds.Contains(newId));
			string childPath = string.Format("@main.#{0}", childCount);
			base.ExpandDataPathAndSet(childPath, "id", newId);
			string descriptionPath = string.Format("@main.#{0}.Input.CA_DESCRIP.#{0}", childCount);
			base.ExpandDataPathAndSet(descriptionPath, "value", description);
			return true;
		}

		public class grdColumns_GridData_ItemTemplate : MMViewModel
		{
			/// <summary>
			/// Editable row name, exposed as ExternalRestrictedName; GetId reads its value, and the
			/// visibility tests below compare against it.
			/// </summary>
			public static readonly CxvPropertyDeclaration txtColumnName_var1_Property = CxvPropertyDeclaration.Register("txtColumnName_var1", typeof(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate), new CxvVariableProperty
			{
				ExposeAs = CxvVariableTypeCode.ExternalRestrictedName,
				DataPath = "@main.@y",
				IsReadOnly = false,
				IsCalculated = false
			});

			public string GetId()
			{
				return CxsConverter.ValueToString(base.ResolveViewPropertyPath("txtColumnName_var1.Value", null));
			}

			/// <summary>
			/// Reads the description through the view property path txtDescription_var1.Value, the
			/// same way GetId reads the name.
			/// </summary>
			public string GetDescription()
			{
				return CxsConverter.ValueToString(base.ResolveViewPropertyPath("txtDescription_var1.Value", null));
			}

			public object txtColumnName_var1
			{
				get
				{
					return base.GetValue(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate.txtColumnName_var1_Property);
				}
			}

			public static readonly CxvPropertyDeclaration txtDescription_var1_Property = CxvPropertyDeclaration.Register("txtDescription_var1", typeof(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate), new CxvVariableProperty
			{
				DataPath = "@main.@y.Input.DESCRIPTION"
			});

			public object txtDescription_var1
			{
				get
				{
					return base.GetValue(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate.txtDescription_var1_Property);
				}
			}

			/// <summary>
			/// Maps the stored YES/NO to a bool that defaults to false, and is shown only when the
			/// row's name value is not the empty string.
			/// </summary>
			public static readonly CxvPropertyDeclaration chkActive_var1_Property = CxvPropertyDeclaration.Register("chkActive_var1", typeof(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate), new CxvBooleanProperty
			{
				DataPath = "@main.@y.Input.ACTIVE",
				TrueValue = "YES",
				FalseValue = "NO",
				DefaultValue = false,
				IsVisibleCondition = new CxvLogicalTest
				{
					PropertyPath = "txtColumnName_var1.Value",
					Operator = CxvLogicalOperator.NotEqual,
					Value = ""
				}
			});

			public object chkActive_var1
			{
				get
				{
					return base.GetValue(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate.chkActive_var1_Property);
				}
			}

			/// <summary>
			/// Per-row delete button, shown under the same condition as the active check box.
			/// </summary>
			public static readonly CxvPropertyDeclaration cmdDelete_var1_Property = CxvPropertyDeclaration.Register("cmdDelete_var1", typeof(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate), new CxvCmdButtonProperty
			{
				IsVisibleCondition = new CxvLogicalTest
				{
					PropertyPath = "txtColumnName_var1.Value",
					Operator = CxvLogicalOperator.NotEqual,
					Value = ""
				}
			});

			public object cmdDelete_var1
			{
				get
				{
					return base.GetValue(MMOperatingSteps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate.cmdDelete_var1_Property);
				}
			}
		}
	}
}
