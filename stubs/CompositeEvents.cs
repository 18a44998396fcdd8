// Stand-in for the host program's composite application library: the event aggregator, its
// events, and the delegate command.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>One event per type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            object existing;
            if (!_events.TryGetValue(typeof(TEventType), out existing))
            {
                existing = new TEventType();
                _events.Add(typeof(TEventType), existing);
            }
            return (TEventType)existing;
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>Calls its subscribers on Publish, in the order they subscribed.</summary>
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            // The stub keeps a strong reference to each action, whereas Prism's Subscribe by
            // default holds only a weak reference to the subscriber.
            _subscribers.Add(action);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            _subscribers.Remove(action);
        }

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in _subscribers.ToArray())
            {
                action(payload);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are dropped, so no can-execute change is ever announced in this stub,
            // unlike Prism's DelegateCommand, which raises CanExecuteChanged from
            // RaiseCanExecuteChanged.
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}

namespace BelneLia.Visualisation.CommonShell
{
    public enum CompositeEventRoutingStrategy
    {
        Direct
    }

    public class RoutedCompositePresentationEvent<TPayload> : CompositePresentationEvent<TPayload>
    {
        public CompositeEventRoutingStrategy RoutingStrategy { get; set; }
    }
}
