/*
 * Exposes the ids of six STEPSPC nodes under @main.CC Nodes and lists them as the data paths of
 * one tab item. It also keeps the operating_id parameter equal to the id found three parents above
 * @main. That id is first read on the initial update through a property watch; when the watched
 * data changes, the watch re-runs the lookup, and Unload detaches it.
 */
using System;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.MMControls;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
	public class MMOperatingSteps_Steps_ViewModel : MMBatchProcessTabPageViewModel
	{
		private CxvPropertyWatch _diaWatch;

		public object STEPSPC1
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ViewModel.STEPSPC1_Property);
			}
		}

		public static readonly CxvPropertyDeclaration STEPSPC1_Property = CxvPropertyDeclaration.Register("STEPSPC1", typeof(MMOperatingSteps_Steps_ViewModel), new CxvVariableProperty
		{
			DataPath = "@main.CC Nodes.STEPSPC1.@id"
		});

		public object STEPSPC2
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ViewModel.STEPSPC2_Property);
			}
		}

		public static readonly CxvPropertyDeclaration STEPSPC2_Property = CxvPropertyDeclaration.Register("STEPSPC2", typeof(MMOperatingSteps_Steps_ViewModel), new CxvVariableProperty
		{
			DataPath = "@main.CC Nodes.STEPSPC2.@id"
		});

		public object STEPSPC3
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ViewModel.STEPSPC3_Property);
			}
		}

		public static readonly CxvPropertyDeclaration STEPSPC3_Property = CxvPropertyDeclaration.Register("STEPSPC3", typeof(MMOperatingSteps_Steps_ViewModel), new CxvVariableProperty
		{
			DataPath = "@main.CC Nodes.STEPSPC3.@id"
		});

		public object STEPSPC4
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ViewModel.STEPSPC4_Property);
			}
		}

		public static readonly CxvPropertyDeclaration STEPSPC4_Property = CxvPropertyDeclaration.Register("STEPSPC4", typeof(MMOperatingSteps_Steps_ViewModel), new CxvVariableProperty
		{
			DataPath = "@main.CC Nodes.STEPSPC4.@id"
		});

		public object STEPSPC5
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ViewModel.STEPSPC5_Property);
			}
		}

		public static readonly CxvPropertyDeclaration STEPSPC5_Property = CxvPropertyDeclaration.Register("STEPSPC5", typeof(MMOperatingSteps_Steps_ViewModel), new CxvVariableProperty
		{
			DataPath = "@main.CC Nodes.STEPSPC5.@id"
		});

		public object STEPSPC6
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ViewModel.STEPSPC6_Property);
			}
		}

		public static readonly CxvPropertyDeclaration STEPSPC6_Property = CxvPropertyDeclaration.Register("STEPSPC6", typeof(MMOperatingSteps_Steps_ViewModel), new CxvVariableProperty
		{
			DataPath = "@main.CC Nodes.STEPSPC6.@id"
		});

		public object tab1_var
		{
			get
			{
				return base.GetValue(MMOperatingSteps_Steps_ViewModel.tab1_var_Property);
			}
		}

		/// <summary>
		/// The tab item's CompleteDataPaths name the six STEPSPC properties above by their @ names.
		/// </summary>
		public static readonly CxvPropertyDeclaration tab1_var_Property = CxvPropertyDeclaration.Register("tab1_var", typeof(MMOperatingSteps_Steps_ViewModel), new CxvTabItemProperty
		{
			CompleteDataPaths = 
			{
				"@STEPSPC1",
				"@STEPSPC2",
				"@STEPSPC3",
				"@STEPSPC4",
				"@STEPSPC5",
				"@STEPSPC6"
			}
		});

		protected override void OnUpdateData()
		{
			// Only the first update starts the lookup; later refreshes come from the watch's
			// event, not from OnUpdateData.
			if (base.IsInitialUpdate)
			{
				this.UpdateOperatingId();
			}
			base.OnUpdateData();
		}

		private void UpdateOperatingId()
		{
			// The handler is detached before the watch is reused, so re-subscribing at the end
			// never attaches it twice.
			if (this._diaWatch != null)
			{
				this._diaWatch.PropertyDependencyChanged -= this._diaWatch_PropertyDependencyChanged;
			}
			// An existing watch is emptied and reused; otherwise a new one is created.
			if (this._diaWatch != null)
			{
				this._diaWatch.Clear();
			}
			else
			{
				this._diaWatch = new CxvPropertyWatch();
			}
			// Passing the watch records the data the lookup depended on, so a later change to any
			// of it raises PropertyDependencyChanged.
			string operatingId = CxsConverter.ValueToString(base.ExpandDataPathAndGet("@main.@parent.@parent.@parent", "id", null, this._diaWatch));
			base.ResolveUpdateParameter("operating_id", operatingId);
			// If nothing was recorded there is nothing to watch, so the watch is dropped and
			// Unload has nothing to detach.
			if (!this._diaWatch.IsEmpty)
			{
				this._diaWatch.PropertyDependencyChanged += this._diaWatch_PropertyDependencyChanged;
				return;
			}
			this._diaWatch = null;
		}

		/// <summary>
		/// Re-runs the whole lookup, which clears and refills the same watch instead of adding a
		/// second one.
		/// </summary>
		private void _diaWatch_PropertyDependencyChanged(object sender, EventArgs e)
		{
			this.UpdateOperatingId();
		}

		public override void Unload()
		{
			// Detaches, clears and drops the watch before the base unload, so no later data change
			// calls back into this view model.
			if (this._diaWatch != null)
			{
				this._diaWatch.PropertyDependencyChanged -= this._diaWatch_PropertyDependencyChanged;
				this._diaWatch.Clear();
				this._diaWatch = null;
			}
			base.Unload();
		}
	}
}
