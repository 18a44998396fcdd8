using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using BelneLia.LanroVex.MMControls;
using BelneLia.LanroVex.MMForms.OperatingSteps.Control;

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
    }
}
