/*
 * Defines an event, routed directly, that carries a variable name and a data path. The
 * operating-steps view model subscribes to it and selects that variable's grid row when the path
 * matches its own page.
 */
using System;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Presentation.Events;

namespace BelneLia.LanroVex.MMForms.OperatingSteps
{
    public class SetFocusedVariableEventArgs : EventArgs
    {
        public SetFocusedVariableEventArgs(string varName, string dataPath)
        {
            this.VariableName = varName;
            this.DataPath = dataPath;
        }

        public string VariableName
        {
            get;
            set;
        }

        public string DataPath
        {
            get;
            set;
        }
    }

    public class SetFocusedVariableEvent : RoutedCompositePresentationEvent<SetFocusedVariableEventArgs>
    {
        public SetFocusedVariableEvent()
        {
            this.RoutingStrategy = CompositeEventRoutingStrategy.Direct;
        }
    }
}
