// Stand-in for Microsoft.Practices.Prism.Commands (Prism for WPF): DelegateCommand, DelegateCommand<T>
// and CompositeCommand, with only the members the OBTARO code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// An ICommand whose Execute and CanExecute call delegates. RaiseCanExecuteChanged tells the
    /// bound controls to ask CanExecute again; it is raised on the UI thread when one exists.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Prism throws ArgumentNullException here when either delegate is null; this stub accepts
        /// null and fails only later, when the command is executed or asked CanExecute.
        /// </summary>
        protected DelegateCommandBase(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are held by strong references here, unlike Prism's DelegateCommandBase, which
        /// keeps them as weak references.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
                return;
            }
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod())
        {
        }

        public void Execute()
        {
            ((ICommand)this).Execute(null);
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, o => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => executeMethod((T)o), o => canExecuteMethod((T)o))
        {
        }

        public void Execute(T parameter)
        {
            ((ICommand)this).Execute(parameter);
        }
    }

    /// <summary>
    /// A command that hands Execute on to every registered command (used for the application-wide
    /// navigate command: the Shell registers its own command, others execute the composite).
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public void RegisterCommand(ICommand command)
        {
            lock (_commands)
            {
                // Registering the same command twice is silently ignored in this stub, whereas
                // Prism throws InvalidOperationException.
                if (_commands.Contains(command))
                    return;
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnRegisteredCommandCanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            ICommand[] commands;
            lock (_commands)
                commands = _commands.ToArray();
            return commands.Length > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public void Execute(object parameter)
        {
            ICommand[] commands;
            lock (_commands)
                commands = _commands.ToArray();
            foreach (var command in commands)
                command.Execute(parameter);
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
