/*
 * Configuration tab page for steps, with paste support inherited from its base. When the page
 * first gets a non-zero width, it points its tree view at the unit procedures path supplied by its
 * view model.
 */
using BelneLia.LanroVex.MMControls;
using System.Windows;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    /// <summary>
    /// Interaction logic for MMOperatingSteps_Steps_Config.xaml
    /// </summary>
    [System.Runtime.InteropServices.ProgId("OperatingSteps.MMOperatingSteps_Steps_Config")]
    public partial class MMOperatingSteps_Steps_Config : MMTabPagePastable
    {
        public MMOperatingSteps_Steps_Config()
        {
            InitializeComponent();

            this.ViewModelType = typeof(MMOperatingSteps_Steps_Config_ViewModel);
        }

        /// <summary>
        /// Both ribbon overrides pass straight through to the pastable base.
        /// </summary>
        public override bool OnRibbonCanPaste()
        {
            return base.OnRibbonCanPaste();
        }

        public override bool OnRibbonPaste()
        {
            return base.OnRibbonPaste();
        }

        /// <summary>
        /// As on the unit procedures page: once the page has a width, the diagram gets its path.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Runs only on the change from zero width to a positive width, not on every later
            // resize.
            if (sizeInfo.PreviousSize.Width == 0.0 && sizeInfo.NewSize.Width > 0.0)
            {
                // Setting the path to empty first means the next assignment is a change from
                // empty, even if the path was already set before.
                this.treeviewControl1.DataPath = string.Empty;
                // The cast holds because the constructor sets ViewModelType to this view model
                // type.
                this.treeviewControl1.DataPath = ((MMOperatingSteps_Steps_Config_ViewModel)this.ViewModel).UnitProceduresCxsPath;
            }
            base.OnRenderSizeChanged(sizeInfo);
        }
    }
}
