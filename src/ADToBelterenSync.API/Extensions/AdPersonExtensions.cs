/*
 * Converts an AdPerson into the sync User model by copying the account name, names, email and
 * company. It maps each AdMembership to a BelterenMembership that has the same department and
 * group.
 */
using ADToBelterenSync.Domain.Entities.Ldap;
using ADToBelterenSync.Domain.Entities.Sync;
using System.Linq;

namespace ADToBelterenSync.API.Extensions
{
    public static class AdPersonExtensions
    {
        public static User ToUser(this AdPerson adPerson)
        {
            // A null User or MemberOf throws NullReferenceException; memberships keep their source
            // order.
            var user = adPerson.User;
            var memberships = adPerson.MemberOf.Memberships.Select(ToBelterenMembership).ToList();

            return new User
            {
                Username = user.SamAccountName,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Email = user.Email,
                Company = user.Company,
                BelterenMemberships = memberships
            };
        }

        private static BelterenMembership ToBelterenMembership(AdMembership m)
        {
            return new BelterenMembership
            {
                Department = m.Department,
                Group = m.Group
            };
        }
    }
}
