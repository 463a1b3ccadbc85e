/*
 * Collects field validators for one page and reports whether the page shows errors. Each property
 * added through AddProperty gets NotifyErrors as its change callback, so any change to a field
 * value re-checks the whole page and passes the result to NotifyPageError. Setting ShowErrors
 * pushes the flag to every item, then reports once.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace FreezerReader.Validations
{
    public class PageValidation : BindableBase, IPageValidation
    {
        private readonly List<ValidatableObject> validationItems;
        
        public PageValidation()
        {
            validationItems = new List<ValidatableObject>();
        }

        public void AddProperty<T>(ValidatableObject<T> property)
        {
            validationItems.Add(property);
            property.NotifyPageValidationChange = NotifyErrors;
        }

        public Action<bool> NotifyPageError { get; set; }

        bool showErrors;
        public bool ShowErrors
        {
            get { return showErrors; }
            set
            {
                showErrors = value;
                foreach (var item in validationItems)
                    item.ShowError = value;
                NotifyErrors();
            }
        }

        /// <summary>
        /// Returns false while errors are hidden. Otherwise it returns true if any item fails.
        /// Every item is still validated, because &amp;= does not short-circuit, so each item
        /// refreshes its own ErrorMessage.
        /// </summary>
        bool UpdatePageErrors()
        {
            if (!ShowErrors)
                return false;
            bool valid = true;
            foreach (var item in validationItems)
            {
                valid &= item.Validate();
            }
            return !valid;
        }

        void NotifyErrors()
        {
            NotifyPageError?.Invoke(UpdatePageErrors());
        }
    }    
}
