/*
 * Steps tab page that loads its XAML and names MMOperatingSteps_Steps_ViewModel as the view model
 * type for its template base.
 */
using BelneLia.LanroVex.MMControls;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    /// <summary>
    /// Interaction logic for MMOperatingSteps_Steps.xaml
    /// </summary>
    [System.Runtime.InteropServices.ProgId("OperatingSteps.MMOperatingSteps_Steps")]
    public partial class MMOperatingSteps_Steps : MMTabTemplate
    {
        public MMOperatingSteps_Steps()
        {
            InitializeComponent();

            this.ViewModelType = typeof(MMOperatingSteps_Steps_ViewModel);
        }
    }
}
