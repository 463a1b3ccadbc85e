// Stands in for Prism.Core 7.2 commands: DelegateCommand, DelegateCommand<T>, ObservesProperty, RaiseCanExecuteChanged.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;
        private readonly Action<object> executeMethod;
        private readonly Func<object, bool> canExecuteMethod;

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        // Raised on the thread that created the command.
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }
            if (synchronizationContext != null && synchronizationContext != SynchronizationContext.Current)
            {
                synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Execute(object parameter) => executeMethod(parameter);
        public bool CanExecute(object parameter) => canExecuteMethod(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        /// <summary>
        /// A null canExecuteMethod counts as always true in this stub, unlike Prism's
        /// DelegateCommand, which throws ArgumentNullException when either delegate passed is null.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
            : base(_ => executeMethod(), _ => canExecuteMethod?.Invoke() ?? true)
        {
        }

        // () => Owner.Property: re-evaluates CanExecute when the owner raises PropertyChanged for it.
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var owner = (INotifyPropertyChanged)Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            owner.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name)
                {
                    RaiseCanExecuteChanged();
                }
            };
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
            : base(p => executeMethod((T)p), p => canExecuteMethod?.Invoke((T)p) ?? true)
        {
        }
    }
}
