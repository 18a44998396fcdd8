// Stand-in for the host program's localization library: the resource strings that src/ reads,
// in plain English; format strings carry the placeholders their callers fill.
namespace BelneLia.LanroVex.Localization
{
    public static class ApwnResources
    {
        public static string MMBatchSep_OpStep_Config_StopCondition { get { return "Stop at the latest after"; } }
        public static string MMOperatingSteps_StepsManager_Header1 { get { return "Define"; } }
        public static string MMOperatingSteps_Steps_Config_CreateNew { get { return "<Create new>"; } }
        public static string MMOperatingSteps_Steps_Config_Duration { get { return "Duration"; } }
        public static string MMOperatingSteps_Steps_Config_ProcessVariable { get { return "Process variable"; } }
        public static string MMOperatingSteps_Steps_Config_StopTime { get { return "Stop time"; } }
    }

    public static class ApwDlgRes
    {
        public static string Unit_Procedures_Diagram_EditOperation { get { return "Click to edit the operation."; } }
        public static string Unit_Procedures_Diagram_Empty { get { return "No operations"; } }
        public static string Unit_Procedures_Diagram_GreaterThan { get { return "is greater than"; } }
        public static string Unit_Procedures_Diagram_LessThan { get { return "is less than"; } }
        public static string Unit_Procedures_Diagram_Operation { get { return "Operation"; } }
        public static string Unit_Procedures_Diagram_RampDescription { get { return "Ramp {0} to {1} {2} over {3} {4}"; } }
        public static string Unit_Procedures_Diagram_SetDescription { get { return "Set {0} to {1} {2}"; } }
        public static string Unit_Procedures_Diagram_StartAtTime { get { return "Start at {0} {1}"; } }
        public static string Unit_Procedures_Diagram_StartWhen { get { return "Start when"; } }
        public static string Unit_Procedures_Diagram_StopDescription { get { return "Stop by {0}: {1} {2}"; } }
        public static string Unit_Procedures_Diagram_StopEventsOccur { get { return "Stop when any of these occurs:"; } }
        public static string Unit_Procedures_Diagram_StopWhen { get { return "Stop when"; } }
    }
}

namespace BelneLia.LanroVex.Localization.Properties
{
    public static class Resources
    {
        public static string BatchOp_DisableFiltration { get { return "Disable filtration"; } }
        public static string BatchOp_EnableFiltration { get { return "Enable filtration"; } }
        public static string PID_Automatic { get { return "Automatic"; } }
        public static string PID_Manual { get { return "Manual"; } }
        public static string MMCalcul_Input_Define_ViewModel__Attribute { get { return "Attribute"; } }
        public static string MMCalcul_Input_Define_ViewModel__Attribute1 { get { return "Attribute:"; } }
        public static string MMCalcul_Input_Define_ViewModel__Block { get { return "Block"; } }
        public static string MMCalcul_Input_Define_ViewModel__Block1 { get { return "Block:"; } }
        public static string MMCalcul_Input_Define_ViewModel__Component { get { return "Component"; } }
        public static string MMCalcul_Input_Define_ViewModel__Component1 { get { return "Component:"; } }
        public static string MMCalcul_Input_Define_ViewModel__Element { get { return "Element"; } }
        public static string MMCalcul_Input_Define_ViewModel__Element1 { get { return "Element:"; } }
        public static string MMCalcul_Input_Define_ViewModel__ID1 { get { return "ID1"; } }
        public static string MMCalcul_Input_Define_ViewModel__ID11 { get { return "ID1:"; } }
        public static string MMCalcul_Input_Define_ViewModel__ID2 { get { return "ID2"; } }
        public static string MMCalcul_Input_Define_ViewModel__ID21 { get { return "ID2:"; } }
        public static string MMCalcul_Input_Define_ViewModel__ID3 { get { return "ID3"; } }
        public static string MMCalcul_Input_Define_ViewModel__ID31 { get { return "ID3:"; } }
        public static string MMCalcul_Input_Define_ViewModel__ParaNo { get { return "Parameter number"; } }
        public static string MMCalcul_Input_Define_ViewModel__ParaNo1 { get { return "Parameter number:"; } }
        public static string MMCalcul_Input_Define_ViewModel__PropSet { get { return "Property set"; } }
        public static string MMCalcul_Input_Define_ViewModel__PropSet1 { get { return "Property set:"; } }
        public static string MMCalcul_Input_Define_ViewModel__Stream { get { return "Stream"; } }
        public static string MMCalcul_Input_Define_ViewModel__Stream1 { get { return "Stream:"; } }
        public static string MMCalcul_Input_Define_ViewModel__Substream { get { return "Substream"; } }
        public static string MMCalcul_Input_Define_ViewModel__Substream1 { get { return "Substream:"; } }
        public static string MMCalcul_Input_Define_ViewModel__Variable { get { return "Variable"; } }
        public static string MMCalcul_Input_Define_ViewModel__Variable1 { get { return "Variable:"; } }
    }
}
