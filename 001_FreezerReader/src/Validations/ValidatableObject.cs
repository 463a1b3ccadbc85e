/*
 * Field-level validation for bindable values. The non-generic base holds the error message, the
 * show-error flag and a page callback. ValidatableObject<T> wraps a value and its list of rules.
 * On a real change it re-validates, but only while errors are shown, then invokes ChangedCallback
 * and the page callback, in that order. IsNotNullOrEmptyRule is one such rule.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FreezerReader.Validations
{
    public abstract class ValidatableObject : BindableBase
    {
        protected ValidatableObject()
        {
        }

        private string errorMessage = string.Empty;
        private bool isNotValid = false;
        private bool showError = false;

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        public bool IsNotValid
        {
            // The getter ignores the stored isNotValid and recomputes from Validate and showError,
            // so reading it also refreshes ErrorMessage. The setter only serves to raise a change
            // notification.
            get { return !Validate() && showError; }
            set => SetProperty(ref isNotValid, value);
        }

        public Action NotifyPageValidationChange { get; set; }

        public bool ShowError
        {
            get { return showError; }
            set
            {
                SetProperty(ref showError, value);
                // Showing errors marks the item invalid only if it currently fails. Hiding them
                // always clears the flag.
                IsNotValid = value && !Validate();
            }
        }

        public virtual bool Validate()
        {
            return true;
        }
    }

    public class ValidatableObject<T> : ValidatableObject
    {
        private T backValue;
        public List<IValidationRule<T>> Validations { get; }
        public Action<T> ChangedCallback { get; set; }

        public T Value
        {
            get => backValue;
            set
            {
                // Equal assignments do nothing, so the callbacks and the page re-check run only on
                // actual changes.
                if (!Equals(value, backValue))
                {
                    SetProperty(ref backValue, value);
                    if(ShowError)
                        IsNotValid = !Validate();
                    ChangedCallback?.Invoke(value);
                    NotifyPageValidationChange?.Invoke();
                }
            }
        }

        public ValidatableObject(T initialValue = default(T))
        {
            Validations = new List<IValidationRule<T>>();
            backValue = initialValue;
        }

        public override bool Validate()
        {
            // The rules are checked lazily. ErrorMessage becomes the first failing rule's message,
            // or null when all rules pass.
            var errors = Validations.Where(v => !v.Check(Value)).Select(v => v.ErrorMessage);
            ErrorMessage = errors.FirstOrDefault();
            return !errors.Any();
        }
    }

    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ErrorMessage { get; set; }

        public bool Check(T value)
        {
            // Null fails. Otherwise the value passes only if text remains after trimming, so "  "
            // fails.
            if (value == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty((value as string).Trim());
        }
    }
}
