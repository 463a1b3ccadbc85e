using System;
using System.Linq;

namespace FreezerReader.Validations
{
    // A meter (module) id: empty, or up to 15 letters and digits
    public class IsEmptyOrValidId<T> : IValidationRule<T>
    {
        public string ErrorMessage { get; set; }

        public bool Check(T value)
        {
            // Non-string values become null and pass as empty. Length is counted after Trim, so "
            // AB12 " passes.
            var id = (value as string)?.Trim();
            return string.IsNullOrEmpty(id) || (id.Length <= 15 && id.All(char.IsLetterOrDigit));
        }
    }

    // A number (e.g. a picker index, -1 when nothing is picked) that is zero or more
    public class IsPositiveNumber<T> : IValidationRule<T>
    {
        public string ErrorMessage { get; set; }

        public bool Check(T value)
        {
            // Null fails. A value that Convert.ToDecimal cannot convert throws instead of failing.
            if (value == null)
            {
                return false;
            }
            return Convert.ToDecimal(value) >= 0;
        }
    }
}
