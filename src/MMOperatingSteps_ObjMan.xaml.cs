/*
 * Tab page bound to MMOperatingSteps_ObjMan_ViewModel that re-points its tree view at the view
 * model's expanded @main path whenever its width rises from zero.
 */
using System.Runtime.InteropServices;
using System.Windows;
using BelneLia.LanroVex.MMControls;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
	[ProgId("OperatingSteps.MMOperatingSteps_ObjMan")]
	public partial class MMOperatingSteps_ObjMan : MMTabPagePastable
	{
		public MMOperatingSteps_ObjMan()
		{
			this.InitializeComponent();
			base.ViewModelType = typeof(MMOperatingSteps_ObjMan_ViewModel);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			if (sizeInfo.PreviousSize.Width == 0.0 && sizeInfo.NewSize.Width > 0.0)
			{
				MMOperatingSteps_ObjMan_ViewModel viewModel = base.ViewModel as MMOperatingSteps_ObjMan_ViewModel;
				if (viewModel != null)
				{
					// Clearing first makes the next assignment a change from empty, not a repeat
					// of the same path.
					this.treeviewControl1.DataPath = string.Empty;
					this.treeviewControl1.DataPath = viewModel.ReturnDataPath();
				}
			}
			base.OnRenderSizeChanged(sizeInfo);
		}
	}
}
