using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using BelneLia.AspenCxs;
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.AspenCxs.CxsViewModel.ViewData;
using BelneLia.LanroVex.Localization;
using BelneLia.LanroVex.MMControls;
using BelneLia.LanroVex.MMForms.OperatingSteps.Control;
using Infragistics.Windows.DataPresenter;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
	[ProgId("OperatingSteps.MMOperatingSteps_ObjMan")]
	public partial class MMOperatingSteps_ObjMan : MMTabPagePastable
	{
		public MMOperatingSteps_ObjMan()
		{
			this.InitializeComponent();
			// The base class builds the view model from this type, so this tab always pairs with
			// MMOperatingSteps_ObjMan_ViewModel.
			base.ViewModelType = typeof(MMOperatingSteps_ObjMan_ViewModel);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			// Runs only when the width goes from zero to positive, as on first layout, not on
			// every resize.
			if (sizeInfo.PreviousSize.Width == 0.0 && sizeInfo.NewSize.Width > 0.0)
			{
				MMOperatingSteps_ObjMan_ViewModel mmoperatingSteps_ObjMan_ViewModel = base.ViewModel as MMOperatingSteps_ObjMan_ViewModel;
				if (mmoperatingSteps_ObjMan_ViewModel != null)
				{
					// Clearing first makes the next assignment a real change even when the path is
					// the same, so the diagram reloads.
					this.treeviewControl1.DataPath = string.Empty;
					this.treeviewControl1.DataPath = mmoperatingSteps_ObjMan_ViewModel.ReturnDataPath();
				}
			}
			base.OnRenderSizeChanged(sizeInfo);
		}
	}
}
