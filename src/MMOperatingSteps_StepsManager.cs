/*
 * Steps manager tab page and its view model. The view model exposes three case variables found
 * under "CC Nodes" two parents above the main path, namely CONFIG, DEFVAR and ENTDEF. Two tab-item
 * properties take their status from those variables: the first tab is complete through CONFIG, and
 * the second is complete through DEFVAR and entered through ENTDEF. Before each data update, the
 * DEFVAR data cache is refreshed.
 */
using BelneLia.AspenCxs.CxsViewModel;
using BelneLia.LanroVex.MMControls;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    /// <summary>
    /// Interaction logic for MMOperatingSteps_StepsManager.xaml
    /// </summary>
    [System.Runtime.InteropServices.ProgId("OperatingSteps.MMOperatingSteps_StepsManager")]
    public partial class MMOperatingSteps_StepsManager : MMTabTemplate
    {
        public MMOperatingSteps_StepsManager()
        {
            InitializeComponent();

            // The template base builds its view model from this type.
            this.ViewModelType = typeof(MMOperatingSteps_StepsManager_ViewModel);
        }
    }

    public class MMOperatingSteps_StepsManager_ViewModel : MMBatchProcessTabPageViewModel
    {
        public static readonly CxvPropertyDeclaration CONFIG_Property = CxvPropertyDeclaration.Register("CONFIG", typeof(MMOperatingSteps_StepsManager_ViewModel), new CxvVariableProperty()
        {
            DataPath = "@main.@parent.@parent.CC Nodes.CONFIG"
        });
        public static readonly CxvPropertyDeclaration DEFVAR_Property = CxvPropertyDeclaration.Register("DEFVAR", typeof(MMOperatingSteps_StepsManager_ViewModel), new CxvVariableProperty()
        {
            DataPath = "@main.@parent.@parent.CC Nodes.DEFVAR"
        });
        public static readonly CxvPropertyDeclaration ENTDEF_Property = CxvPropertyDeclaration.Register("ENTDEF", typeof(MMOperatingSteps_StepsManager_ViewModel), new CxvVariableProperty()
        {
            DataPath = "@main.@parent.@parent.CC Nodes.ENTDEF"
        });
        public static readonly CxvPropertyDeclaration tab1_var_Property = CxvPropertyDeclaration.Register("tab1_var", typeof(MMOperatingSteps_StepsManager_ViewModel), new CxvTabItemProperty()
        {
            CompleteDataPaths =
            {
                "@CONFIG",
            },
        });
        /// <summary>
        /// The completed state follows DEFVAR, while the entered state follows ENTDEF.
        /// </summary>
        public static readonly CxvPropertyDeclaration tab2_var_Property = CxvPropertyDeclaration.Register("tab2_var", typeof(MMOperatingSteps_StepsManager_ViewModel), new CxvTabItemProperty()
        {
            CompleteDataPaths =
            {
                "@DEFVAR",
            },
            EnteredDataPaths =
            {
                "@ENTDEF",
            },
        });

        #region ICxvViewModel Implementation for MMOperatingSteps_StepsManager_ViewModel

        protected override void OnUpdateData()
        {
            // Without a resolved provider the cache refresh is skipped, but the base update still
            // runs.
            if (ResolvedCxsProvider != null)
            {
                // Expands the same path that DEFVAR_Property uses, so DEFVAR reads current data in
                // the base update that follows.
                ResolvedCxsProvider.UpdateDataCache(ExpandDataPath("@main.@parent.@parent.CC Nodes.DEFVAR"));
            }

            base.OnUpdateData();
        }
        #endregion

        #region Public Properties for MMOperatingSteps_StepsManager_ViewModel

        /// <summary>
        /// Get the CONFIG property.
        /// </summary>
        public object CONFIG
        {
            get
            {
                // Values are read through the registered declarations and are exposed read-only.
                return GetValue(CONFIG_Property);
            }
        }

        /// <summary>
        /// Get the DEFVAR property.
        /// </summary>
        public object DEFVAR
        {
            get
            {
                return GetValue(DEFVAR_Property);
            }
        }

        /// <summary>
        /// Get the ENTDEF property.
        /// </summary>
        public object ENTDEF
        {
            get
            {
                return GetValue(ENTDEF_Property);
            }
        }

        /// <summary>
        /// Get the tab1_var property.
        /// </summary>
        public object tab1_var
        {
            get
            {
                return GetValue(tab1_var_Property);
            }
        }

        /// <summary>
        /// Get the tab2_var property.
        /// </summary>
        public object tab2_var
        {
            get
            {
                return GetValue(tab2_var_Property);
            }
        }


        #endregion
    }
}
