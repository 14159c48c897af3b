/*
 * Creates or updates a SmartLoyalty user account whose user name comes from a format string and
 * whose initial password equals that name. EvalIfActivated looks the user up through the user
 * management service and caches the result in userFromSvc. Save then builds on that cache: if a
 * user was found, it updates it; otherwise it creates a new one. Calling EvalIfActivated before
 * Save is what makes Save modify an existing account instead of adding a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using VallaLio.Business.Membership.Helper;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Seed.CodeTable;

namespace VallaLio.Solution.SmartLoyalty.Domain.Infrastructure
{
    internal class UserLink
    {
        readonly IUserManagementApplicationService userManagementSvc;
        /// <summary>
        /// Only EvalIfActivated assigns this, so it stays null until that method finds a user.
        /// </summary>
        UserDto userFromSvc;

        public UserLink(IUserManagementApplicationService userManagementSvc, string formatString, params object[] args)
        {
            this.userManagementSvc = userManagementSvc;
            UserName = Code.UserName.Get(formatString, args);
            // The initial password is the user name, and EvalIfActivated checks the stored
            // password against this value.
            Password = UserName;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }

        public bool EvalIfActivated()
        {
            // A null lookup result is not cached, so each call repeats the lookup until a user
            // exists.
            userFromSvc = userFromSvc ?? userManagementSvc.GetUser(UserName);
            if (userFromSvc == null)
                return false;

            var cryptoPass = userFromSvc.GetCryptoPass();
            // The user counts as activated only if it is active and its stored password no longer
            // matches the initial password.
            return userFromSvc.IsActive
                && !cryptoPass.Equals(UserHelper.GetCryptoPass(UserName, Password, cryptoPass), StringComparison.InvariantCultureIgnoreCase);
        }

        public UserDto Save(string firstName, string lastName, string email, string uidCode, string uidSerie, List<string> roles,
                            string appCode, string scopeCode, string staffRoleCode, List<AttributeValueDto> attributes)
        {
            return Save(firstName, lastName, email, uidCode, uidSerie, roles, scopeCode, staffRoleCode, attributes);
        }

        public UserDto Save(string firstName, string lastName, string email, string uidCode, string uidSerie, List<string> roles,
                            string scopeCode, string staffRoleCode, List<AttributeValueDto> attributes)
        {
            return Save(new
            {
                FirstName = firstName,
                LastName = lastName,
                Email = email,
                UidCode = uidCode,
                UidSerie = uidSerie,
                Roles = roles,
                ScopeCode = scopeCode,
                StaffRoleCode = staffRoleCode,
                Attributes = attributes
            });
        }

        public UserDto Save(dynamic data)
        {
            var user = userFromSvc ?? new UserDto();
            user.FirstName = data.FirstName;
            user.LastName = data.LastName;
            user.Email = data.Email;
            user.UidCode = data.UidCode;
            user.UidSerie = data.UidSerie;
            user.Roles = data.Roles;
            user.AppCode = CodeConst.Application.SmartLoyalty.Code;

            if (data.Attributes != null)
                foreach (AttributeValueDto v in data.Attributes)
                    user.SetAttributeValue(v.AttributeCode, v.Value, true);

            // Reflection keeps the property read from throwing when data lacks ScopeCode; the
            // nine-argument overload always supplies it.
            if (data.GetType().GetProperty("ScopeCode") != null)
                user.SetAttributeValue(CodeConst.Attribute.Scope.Code, (string)data.ScopeCode, true);

            if (data.GetType().GetProperty("StaffRoleCode") != null)
                user.SetAttributeValue(CodeConst.Attribute.StaffRole.Code, (string)data.StaffRoleCode, true);

            user.SetUserName(UserName);
            // Only new accounts get a password, so an existing user keeps the password it already
            // has.
            if (userFromSvc == null)
                user.SetPassword(Password);
            return userFromSvc == null ? userManagementSvc.AddUser(user) : userManagementSvc.ModifyUser(user);
        }
    }
}
