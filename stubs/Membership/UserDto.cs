// Stand-in for the Membership service (VallaLio.Business.Membership), the user management and sign-in
// service that the library's caller hands in: a user as that service returns it.
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Helper;

namespace VallaLio.Business.Membership.Service.BaseDto
{
    public class UserDto
    {
        public UserDto()
        {
            Roles = new List<string>();
            Attributes = new List<UserAttributeDto>();
        }

        public Guid Id { get; set; }
        public string UserName { get; private set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public string AppCode { get; set; }
        public bool IsActive { get; set; }
        public List<string> Roles { get; set; }
        public List<UserAttributeDto> Attributes { get; set; }
        private string cryptoPassword;

        public void SetUserName(string userName)
        {
            UserName = userName;
        }

        public void SetPassword(string password)
        {
            cryptoPassword = UserHelper.GetCryptoPass(UserName, password, null);
        }

        public string GetCryptoPass()
        {
            return cryptoPassword;
        }

        public void SetAttributeValue(string attributeCode, string value, bool applyToUser = false)
        {
            var attribute = Attributes.FirstOrDefault(a => a.AttributeCode == attributeCode);
            if (attribute == null)
                Attributes.Add(attribute = new UserAttributeDto { AttributeCode = attributeCode });
            attribute.Value = value;
        }
    }

    public class UserAttributeDto
    {
        public string AttributeCode { get; set; }
        public string Value { get; set; }
    }
}
