using System.Windows;
using System.Runtime.InteropServices;
using BelneLia.LanroVex.MMControls;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    /// <summary>
    /// Interaction logic for MMOperatingSteps_Steps_ObjMan.xaml
    /// </summary>
    [ProgId("OperatingSteps.MMOperatingSteps_Steps_ObjMan")]
    public partial class MMOperatingSteps_Steps_ObjMan : MMTabPagePastable
    {
        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor.
        /// </summary>
        public MMOperatingSteps_Steps_ObjMan()
        {
            this.InitializeComponent();
            // Only the view model's type is recorded; no instance is created here.
            this.ViewModelType = typeof(MMOperatingSteps_Steps_ObjMan_ViewModel);
        }

        /// <summary>
        /// As on the unit procedures page: once the page has a width, the diagram gets its path.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (sizeInfo.PreviousSize.Width == 0.0 && sizeInfo.NewSize.Width > 0.0)
            {
                this.treeviewControl1.DataPath = string.Empty;
                this.treeviewControl1.DataPath = ((MMOperatingSteps_Steps_ObjMan_ViewModel)this.ViewModel).UnitProceduresCxsPath;
            }
            base.OnRenderSizeChanged(sizeInfo);
        }
    }
}
