/*
 * Validation contracts. A page validation collects validatable properties and reports page-level
 * errors through NotifyPageError, and each rule checks one value and holds its own message.
 */
using System;

namespace FreezerReader.Validations
{
    public interface IPageValidation
    {
        void AddProperty<T>(ValidatableObject<T> property);
        Action<bool> NotifyPageError { get; set; }
        bool ShowErrors { get; set; }
    }

    public interface IValidationRule<T>
    {
        string ErrorMessage { get; set; }
        bool Check(T value);
    }
}
