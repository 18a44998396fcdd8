using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.MMControls;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
	/// <summary>
	/// Object manager of one unit procedure's operations, the first tab of
	/// MMOperatingSteps_StepsManager. "@main" is the operations folder, so the operations are its
	/// children and the unit procedure's inputs are at "@main.@parent.@parent.Input".
	/// </summary>
	public class MMOperatingSteps_Steps_ObjMan_ViewModel : MMBatchProcessTabPageViewModel
	{
		/// <summary>
		/// Each of these command fields stays null until its property is first read; that read
		/// builds the command and keeps it, so later reads get the same instance.
		/// </summary>
		private ICommand _cmdAdd_Command;

		private ICommand _cmdDuplicate_Command;

		private ICommand _cmdDelete_Command;

		private ICommand _cmdView_Command;

		private ICommand _cmdMoveUp_Command;

		private ICommand _cmdMoveDown_Command;

		private ICommand _cmdViewSummary_Command;

		private ICommand _findStartCriterionVariablesCommand;

		private ICommand _cmdDeleteStartCriterion_Command;

		/// <summary>
		/// This stays null until something sets SelectedRowIndexes, and MoveSelectedOperation
		/// treats null as no selection.
		/// </summary>
		private ObservableCollection<int> _SelectedRowIndexes;

		public static readonly CxvPropertyDeclaration grdColumns_GridData_Property = CxvPropertyDeclaration.Register("grdColumns_GridData", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel), new CxvVectorProperty
		{
			ItemType = typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate),
			IndexBasis = new CxvChildCountIndexBasis
			{
				DataPath = "@main",
				UseChildId = true,
				Name = "y",
				ProxyRow = false
			}
		});

		public object grdColumns_GridData
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.grdColumns_GridData_Property);
			}
		}

		/// <summary>
		/// Changing the selection resets the Duplicate command's enable state.
		/// </summary>
		public ObservableCollection<int> SelectedRowIndexes
		{
			get
			{
				return this._SelectedRowIndexes;
			}
			set
			{
				// The field is stored before the change notice and the can-execute reset, so both
				// see the new selection; selecting a second row turns the count to 2 and disables
				// Duplicate.
				this._SelectedRowIndexes = value;
				base.OnPropertyChanged("SelectedRowIndexes");
				((CxvDelegateCommand<object>)this.cmdDuplicate_Command).ResetCanExecuteValue();
			}
		}

		public string UnitProceduresCxsPath
		{
			get
			{
				return base.ExpandDataPath("@main");
			}
		}

		public ICommand cmdAdd_Command
		{
			get
			{
				if (this._cmdAdd_Command == null)
				{
					this._cmdAdd_Command = new CxvDelegateCommand<object>(this.cmdAdd_CommandExecute);
				}
				return this._cmdAdd_Command;
			}
		}

		private void cmdAdd_CommandExecute(object parameter)
		{
			string childName;
			// Asks the host's add-child dialog for a new child of the expanded "@main" folder.
			base.ShowAddChildDialog(base.ExpandDataPath("@main"), out childName, true);
		}

		/// <summary>
		/// This is true exactly when one row is selected; a selection of zero or two rows makes it
		/// false.
		/// </summary>
		public static CxvPropertyDeclaration cmdDuplicateCanExecuteProperty = CxvPropertyDeclaration.Register("cmdDuplicateCanExecute", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel), new CxvLogicalProperty
		{
			PropertyPath = "SelectedRowIndexes.Count",
			Operator = CxvLogicalOperator.Equal,
			Value = 1
		});

		public CxvLogicalPropertyData cmdDuplicateCanExecute
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.cmdDuplicateCanExecuteProperty) as CxvLogicalPropertyData;
			}
		}

		public ICommand cmdDuplicate_Command
		{
			get
			{
				if (this._cmdDuplicate_Command == null)
				{
					// The command takes its enable state from cmdDuplicateCanExecute.Value on this
					// view model, and the SelectedRowIndexes setter makes it read that value
					// again.
					this._cmdDuplicate_Command = new CxvDelegateCommand<object>(this.cmdDuplicate_CommandExecute, this, MMOperatingSteps_Steps_ObjMan_ViewModel.cmdDuplicateCanExecuteProperty.Name + ".Value");
				}
				return this._cmdDuplicate_Command;
			}
		}

		private void cmdDuplicate_CommandExecute(object parameter)
		{
			IList list = this.grdColumns_GridData as IList;
			// Takes the first selected index, which the can-execute rule makes the only one, and
			// finds that grid row; for a selected HEAT row, the node duplicated is "@main.HEAT".
			grdColumns_GridData_ItemTemplate row = list[this.SelectedRowIndexes[0]] as grdColumns_GridData_ItemTemplate;
			DuplicateHelper duplicateHelper = new DuplicateHelper(base.UnityContainer);
			duplicateHelper.DuplicateOperation(base.ExpandDataPath("@main." + row.GetId()));
		}

		public ICommand cmdDelete_Command
		{
			get
			{
				if (this._cmdDelete_Command == null)
				{
					// This is a plain DelegateCommand with no can-execute test, and its argument
					// names the child of "@main" to delete.
					this._cmdDelete_Command = new DelegateCommand<object>(this.cmdDelete_Command_Execute);
				}
				return this._cmdDelete_Command;
			}
		}

		private void cmdDelete_Command_Execute(object args)
		{
			// A null argument deletes nothing; otherwise the argument, turned into a string, is
			// the one id passed for removal.
			if (args != null)
			{
				base.DeleteChildren(base.ExpandDataPath("@main"), new Collection<string> { CxsConverter.ValueToString(args) }, false);
			}
		}

		public ICommand cmdView_Command
		{
			get
			{
				if (this._cmdView_Command == null)
				{
					this._cmdView_Command = new CxvDelegateCommand<object>(this.cmdView_CommandExecuted);
				}
				return this._cmdView_Command;
			}
		}

		private void cmdView_CommandExecuted(object parameter)
		{
			base.GoToChild(parameter, "Simulation");
		}

		public ICommand cmdMoveUp_Command
		{
			get
			{
				if (this._cmdMoveUp_Command == null)
				{
					// An offset of -1 moves the selected operation one place toward the top.
					this._cmdMoveUp_Command = new CxvDelegateCommand<object>(p => this.MoveSelectedOperation(-1));
				}
				return this._cmdMoveUp_Command;
			}
		}

		public ICommand cmdMoveDown_Command
		{
			get
			{
				if (this._cmdMoveDown_Command == null)
				{
					// An offset of +1 moves the selected operation one place toward the bottom.
					this._cmdMoveDown_Command = new CxvDelegateCommand<object>(p => this.MoveSelectedOperation(1));
				}
				return this._cmdMoveDown_Command;
			}
		}

		/// <summary>
		/// Moves the one selected operation by offset places among the children of "@main"; the
		/// first cannot move up and the last cannot move down. The selection follows it.
		/// </summary>
		private void MoveSelectedOperation(int offset)
		{
			// A move needs exactly one selected row; a null, empty or multiple selection does
			// nothing.
			if (this.SelectedRowIndexes == null || this.SelectedRowIndexes.Count != 1)
			{
				return;
			}
			int index = this.SelectedRowIndexes[0];
			// A missing or unreadable child count counts as 0, which blocks every move; with two
			// operations, index 1 can move by -1 to 0 but not by +1, since 2 is not below 2.
			int childCount = CxsConverter.ValueToInt32(base.ExpandDataPathAndGet("@main", "child_count")) ?? 0;
			if (index + offset < 0 || index + offset >= childCount)
			{
				return;
			}
			// The display is refreshed after the move, and only then is the selection set to the
			// new index, so the same operation stays selected and Duplicate is checked again.
			base.MoveChild(base.ExpandDataPath("@main"), index, index + offset);
			base.UpdateDisplay(null);
			this.SelectedRowIndexes = new ObservableCollection<int> { index + offset };
		}

		public ICommand cmdViewSummary_Command
		{
			get
			{
				if (this._cmdViewSummary_Command == null)
				{
					// Opens "Summary" on the node two levels above "@main", the unit procedure
					// that owns these operations.
					this._cmdViewSummary_Command = new CxvDelegateCommand<object>(p => base.GoToNode(base.ExpandDataPath("@main.@parent.@parent"), "Summary", false));
				}
				return this._cmdViewSummary_Command;
			}
		}

		/// <summary>
		/// "TIME" starts the unit procedure at START_TIME; "VARIABLE" starts it when the start
		/// criterion holds.
		/// </summary>
		public static readonly CxvPropertyDeclaration MMOptionGroup1_MultiMap_Property = CxvPropertyDeclaration.Register("MMOptionGroup1_MultiMap", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel), new CxvMultiMapProperty
		{
			Variables =
			{
				new CxvMultiMapVariable
				{
					// This is the one variable behind the option group, bound to the unit
					// procedure's START_OPTION.
					Name = "MMOptionGroup1_var1",
					DataPath = "@main.@parent.@parent.Input.START_OPTION"
				}
			},
			Options =
			{
				new CxvMultiMapOption
				{
					// Option 1 stands for TIME and option 2 for VARIABLE; a START_OPTION holding
					// any other string matches neither option.
					Value = "MMOptionGroup1_MultiMapOption_1",
					Values =
					{
						new CxvMultiMapValue { Variable = "MMOptionGroup1_var1", Value = "TIME" }
					}
				},
				new CxvMultiMapOption
				{
					Value = "MMOptionGroup1_MultiMapOption_2",
					Values =
					{
						new CxvMultiMapValue { Variable = "MMOptionGroup1_var1", Value = "VARIABLE" }
					}
				}
			}
		});

		public object MMOptionGroup1_MultiMap
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.MMOptionGroup1_MultiMap_Property);
			}
		}

		/// <summary>
		/// Reads START_TIME and is enabled only while START_OPTION equals TIME, so choosing
		/// VARIABLE disables it.
		/// </summary>
		public static readonly CxvPropertyDeclaration StartTime_var_Property = CxvPropertyDeclaration.Register("StartTime_var", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel), new CxvVariableProperty
		{
			DataPath = "@main.@parent.@parent.Input.START_TIME",
			IsEnabledCondition = new CxvLogicalTest
			{
				DataPath = "@main.@parent.@parent.Input.START_OPTION",
				Operator = CxvLogicalOperator.Equal,
				Value = "TIME"
			}
		});

		public object StartTime_var
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.StartTime_var_Property);
			}
		}

		/// <summary>
		/// END_OPTION stored as "YES"/"NO".
		/// </summary>
		public static readonly CxvPropertyDeclaration chkEndOption_var_Property = CxvPropertyDeclaration.Register("chkEndOption_var", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel), new CxvBooleanProperty
		{
			DataPath = "@main.@parent.@parent.Input.END_OPTION",
			TrueValue = "YES",
			FalseValue = "NO",
			DefaultValue = false
		});

		/// <summary>
		/// With no END_OPTION in the case, the check takes its DefaultValue of false.
		/// </summary>
		public object chkEndOption_var
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.chkEndOption_var_Property);
			}
		}

		/// <summary>
		/// One row per child of START_VALUE, and a proxy row for a new one.
		/// </summary>
		public static readonly CxvPropertyDeclaration StartCriterionGridData_Property = CxvPropertyDeclaration.Register("StartCriterionGridData", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel), new CxvVectorProperty
		{
			ItemType = typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate),
			IndexBasis = new CxvChildCountIndexBasis
			{
				DataPath = "@main.@parent.@parent.Input.START_VALUE",
				UseChildId = true,
				Name = "y",
				ProxyRow = true
			}
		});

		public object StartCriterionGridData
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_Property);
			}
		}

		public ICommand FindStartCriterionVariablesCommand
		{
			get
			{
				if (this._findStartCriterionVariablesCommand == null)
				{
					this._findStartCriterionVariablesCommand = new CxvDelegateCommand<object>(this.FindStartCriterionVariables_CommandExecute);
				}
				return this._findStartCriterionVariablesCommand;
			}
		}

		/// <summary>
		/// Runs the host's variable search; each variable newly listed in START_VALUE's options
		/// becomes a start criterion row.
		/// </summary>
		private void FindStartCriterionVariables_CommandExecute(object parameter)
		{
			// child_ids_options is read before and after the search, each time falling back to an
			// empty list when it gives null, so the loop below acts only on names the search
			// added.
			Collection<string> oldList = CxsConverter.ValueToStringCollection(base.ExpandDataPathAndGet("@main.@parent.@parent.Input.START_VALUE", "child_ids_options")) ?? new Collection<string>();
			base.FindVariables(base.ExpandDataPath("@main.@parent.@parent.Input.SHOWDLG_STARTCRITERION"), true, false);
			// Refreshes the provider's cache so that the second read sees what FindVariables
			// changed.
			base.ResolvedCxsProvider.UpdateDataCache();
			Collection<string> newList = CxsConverter.ValueToStringCollection(base.ExpandDataPathAndGet("@main.@parent.@parent.Input.START_VALUE", "child_ids_options")) ?? new Collection<string>();
			foreach (string name in newList)
			{
				if (!oldList.Contains(name))
				{
					// The child count is read again for each name, so every new name lands at the
					// next free position "#count"; with old [A], new [A, B, C] and one existing
					// child, B goes to "#1" and C goes to "#2".
					int childCount = CxsConverter.ValueToInt32(base.ExpandDataPathAndGet("@main.@parent.@parent.Input.START_VALUE", "child_count")) ?? 0;
					base.ExpandDataPathAndSet(string.Format("@main.@parent.@parent.Input.START_VALUE.#{0}", childCount), "id", name);
				}
			}
			base.UpdateDisplay(null);
		}

		public ICommand cmdDeleteStartCriterion_Command
		{
			get
			{
				if (this._cmdDeleteStartCriterion_Command == null)
				{
					this._cmdDeleteStartCriterion_Command = new DelegateCommand<object>(this.cmdDeleteStartCriterion_Command_Execute);
				}
				return this._cmdDeleteStartCriterion_Command;
			}
		}

		private void cmdDeleteStartCriterion_Command_Execute(object args)
		{
			if (args != null)
			{
				// Removes the child of START_VALUE whose id is the argument; a null argument does
				// nothing.
				base.DeleteChildren(base.ExpandDataPath("@main.@parent.@parent.Input.START_VALUE"), new Collection<string> { CxsConverter.ValueToString(args) }, false);
			}
		}

		public class grdColumns_GridData_ItemTemplate : MMViewModel
		{
			public static readonly CxvPropertyDeclaration txtColumnName_var1_Property = CxvPropertyDeclaration.Register("txtColumnName_var1", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate), new CxvVariableProperty
			{
				ExposeAs = CxvVariableTypeCode.ExternalRestrictedName,
				DataPath = "@main.@y"
			});

			public string GetId()
			{
				return CxsConverter.ValueToString(base.ResolveViewPropertyPath("txtColumnName_var1.Value", null));
			}

			public object txtColumnName_var1
			{
				get
				{
					return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate.txtColumnName_var1_Property);
				}
			}

			public static readonly CxvPropertyDeclaration txtDescription_var1_Property = CxvPropertyDeclaration.Register("txtDescription_var1", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate), new CxvVariableProperty
			{
				DataPath = "@main.@y.Input.STEP_DESCRIP.@y"
			});

			public object txtDescription_var1
			{
				get
				{
					return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.grdColumns_GridData_ItemTemplate.txtDescription_var1_Property);
				}
			}
		}

		public class StartCriterionGridData_ItemTemplate : MMViewModel
		{
			public static readonly CxvPropertyDeclaration VarName_var_Property = CxvPropertyDeclaration.Register("VarName_var", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate), new CxvVariableProperty
			{
				DataPath = "@main.@parent.@parent.Input.START_VALUE.@y",
				ExposeAs = CxvVariableTypeCode.OPERSET_INPUT
			});

			public object VarName_var
			{
				get
				{
					return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate.VarName_var_Property);
				}
			}

			public static readonly CxvPropertyDeclaration TriggerValue_var_Property = CxvPropertyDeclaration.Register("TriggerValue_var", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate), new CxvVariableProperty
			{
				DataPath = "@main.@parent.@parent.Input.START_VALUE.@y"
			});

			public object TriggerValue_var
			{
				get
				{
					return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate.TriggerValue_var_Property);
				}
			}

			public static readonly CxvPropertyDeclaration TriggerValueUnits_var_Property = CxvPropertyDeclaration.Register("TriggerValueUnits_var", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate), new CxvVariableProperty
			{
				DataPath = "@main.@parent.@parent.Input.START_UOM.@y",
				ExposeAs = CxvVariableTypeCode.UNITS
			});

			public object TriggerValueUnits_var
			{
				get
				{
					return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate.TriggerValueUnits_var_Property);
				}
			}

			public static readonly CxvPropertyDeclaration ApproachFrom_var_Property = CxvPropertyDeclaration.Register("ApproachFrom_var", typeof(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate), new CxvVariableProperty
			{
				DataPath = "@main.@parent.@parent.Input.START_FROM.@y"
			});

			public object ApproachFrom_var
			{
				get
				{
					return base.GetValue(MMOperatingSteps_Steps_ObjMan_ViewModel.StartCriterionGridData_ItemTemplate.ApproachFrom_var_Property);
				}
			}
		}
	}
}
