// Stand-in for the maker's framework (VallaLio.Seed.Validator.DataAnnotations): e-mail address validation.
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Seed.Validator.DataAnnotations
{
    public class EmailValidAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var text = value as string;
            return string.IsNullOrEmpty(text) || new EmailAddressAttribute().IsValid(text);
        }
    }
}
