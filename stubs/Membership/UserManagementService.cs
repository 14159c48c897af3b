// Stand-in for the Membership service (VallaLio.Business.Membership): its user management contract, and an
// in-memory implementation for the library's callers (the example and the tests).
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.BaseDto;

namespace VallaLio.Business.Membership.Service.UserManagement
{
    public interface IUserManagementApplicationService
    {
        UserDto GetUser(string userName);
        UserDto GetUser(Guid userId);
        UserDto AddUser(UserDto user);
        UserDto ModifyUser(UserDto user);
    }

    public class InMemoryUserManagementService : IUserManagementApplicationService
    {
        private readonly Dictionary<Guid, UserDto> users = new Dictionary<Guid, UserDto>();

        public UserDto GetUser(string userName)
        {
            return users.Values.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        public UserDto GetUser(Guid userId)
        {
            UserDto user;
            return users.TryGetValue(userId, out user) ? user : null;
        }

        public UserDto AddUser(UserDto user)
        {
            if (GetUser(user.UserName) != null)
                throw new InvalidOperationException("The user " + user.UserName + " already exists.");
            user.Id = Guid.NewGuid();
            user.IsActive = true;
            users[user.Id] = user;
            return user;
        }

        public UserDto ModifyUser(UserDto user)
        {
            if (!users.ContainsKey(user.Id))
                throw new InvalidOperationException("The user " + user.Id + " does not exist.");
            users[user.Id] = user;
            return user;
        }
    }
}
