/*
 * Holds each synchronisation setting as a SuperProperty. A read returns whatever the property's
 * Get delegate yields at that moment, and a write goes through its Set delegate. The
 * ApplicationConfig, LdapConfig and LdapTypeConfig properties build fresh objects from those
 * delegates on every access. Update copies values from another DynamicSettings into this one. The
 * group methods read the whole group list, transform it through GroupListHelper and write the
 * result back.
 */
using ADToBelterenSync.Domain;
using ADToBelterenSync.Domain.Entities;
using ADToBelterenSync.Domain.Entities.Ldap;
using SingleTenancy.Authentication.ClientCredentials;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ADToBelterenSync.API.Configurations
{
    public class DynamicSettings
    {
        /// <summary>
        /// Mirrors ClientKey; there is no separate CompanyCode property.
        /// </summary>
        public string CompanyCode => ClientKey.Get();

        /// <summary>
        /// A new ApplicationConfig is built on every access, so each read queries every setting
        /// again. GroupMappings wraps each pair's value in a GroupMapping keyed by the pair's key,
        /// and duplicate keys in the group list would make ToDictionary throw.
        /// </summary>
        public ApplicationConfig ApplicationConfig => new ApplicationConfig
        {
            IgnoreLdapDepartment = IgnoreLdapDepartment.Get(),
            DefaultLdapDepartment = DefaultDepartment.Get(),
            GroupMappings = Groups.Get().ToDictionary(item => item.Key, item => new GroupMapping(item.Value)),
            ExtraDefaultGroupDepartmentProperty = ExtraDepartmentProperty.Get(),
            ExtraDefaultGroupProperty = ExtraGroupProperty.Get()
        };

        /// <summary>
        /// Also rebuilt on each access; the returned object keeps the values that were read, so
        /// later Set calls do not change it.
        /// </summary>
        public LdapConfig LdapConfig => new LdapConfig
        {
            LdapPath = LdapPath.Get(),
            LdapUser = LdapUser.Get(),
            LdapPassword = LdapPassword.Get(),
            LdapUseSecureAuthentication = LdapUseSecureAuthentication.Get(),
            GroupObjectClass = GroupObjectClass.Get(),
            GroupNameProperty = GroupNameProperty.Get(),
            UserObjectClass = UserObjectClass.Get(),
            UserNameProperty = UserNameProperty.Get(),
            FirstNameProperty = FirstNameProperty.Get(),
            PreLastNameProperty = PreLastNameProperty.Get(),
            LastNameProperty = LastNameProperty.Get(),
            EmailProperty = EmailProperty.Get(),
            DepartmentProperty = DepartmentProperty.Get()
        };

        public LdapTypeConfig LdapTypeConfig => new LdapTypeConfig
        {
            LdapQueryType = LdapQueryType.Get(),
            UseLdapQuery = UseLdapQuery.Get()
        };

        public SuperProperty<string> ClientKey { get; set; }
        public SuperProperty<string> ClientSecret { get; set; }
        public SuperProperty<string> LdapPath { get; set; }
        public SuperProperty<string> LdapUser { get; set; }
        public SuperProperty<string> LdapPassword { get; set; }
        public SuperProperty<bool> LdapUseSecureAuthentication { get; set; }
        public SuperProperty<IList<KeyValuePair<string, string>>> Groups { get; set; }
        public SuperProperty<string> DefaultDepartment { get; set; }
        public SuperProperty<bool> IgnoreLdapDepartment { get; set; }
        public SuperProperty<bool> UseLdapQuery { get; set; }
        public SuperProperty<string> LdapQueryType { get; set; }
        public SuperProperty<string> GroupObjectClass { get; set; }
        public SuperProperty<string> GroupNameProperty { get; set; }
        public SuperProperty<string> UserObjectClass { get; set; }
        public SuperProperty<string> UserNameProperty { get; set; }
        public SuperProperty<string> FirstNameProperty { get; set; }
        public SuperProperty<string> PreLastNameProperty { get; set; }
        public SuperProperty<string> LastNameProperty { get; set; }
        public SuperProperty<string> EmailProperty { get; set; }
        public SuperProperty<string> DepartmentProperty { get; set; }
        public SuperProperty<string> ExtraGroupProperty { get; set; }
        public SuperProperty<string> ExtraDepartmentProperty { get; set; }
        public SuperProperty<string> ReplayFileGeneration { get; set; }

        public ReplayFileGenerationMode ReplayFileGenerationMode
        {
            get
            {
                // Parsing is case-sensitive, and a null or unparseable value falls back to
                // OnError.
                if (!Enum.TryParse(ReplayFileGeneration.Get(), out ReplayFileGenerationMode mode))
                    return ReplayFileGenerationMode.OnError;
                return mode;
            }
        }

        /// <summary>
        /// Copies each setting from settings into this instance in the order listed. Only the
        /// string overload tolerates null SuperProperty references, so ClientSecret is skipped when
        /// it is unset; a null group or boolean property on either side throws
        /// NullReferenceException.
        /// </summary>
        public void Update(DynamicSettings settings)
        {
            Update(ClientKey, settings.ClientKey);
            Update(ClientSecret, settings.ClientSecret);
            Update(LdapPath, settings.LdapPath);
            Update(LdapPassword, settings.LdapPassword);
            Update(LdapUser, settings.LdapUser);
            Update(LdapUseSecureAuthentication, settings.LdapUseSecureAuthentication);
            Update(Groups, settings.Groups);
            Update(DefaultDepartment, settings.DefaultDepartment);
            Update(IgnoreLdapDepartment, settings.IgnoreLdapDepartment);
            Update(GroupObjectClass, settings.GroupObjectClass);
            Update(GroupNameProperty, settings.GroupNameProperty);
            Update(UserObjectClass, settings.UserObjectClass);
            Update(UserNameProperty, settings.UserNameProperty);
            Update(FirstNameProperty, settings.FirstNameProperty);
            Update(PreLastNameProperty, settings.PreLastNameProperty);
            Update(LastNameProperty, settings.LastNameProperty);
            Update(EmailProperty, settings.EmailProperty);
            Update(DepartmentProperty, settings.DepartmentProperty);
            Update(ExtraGroupProperty, settings.ExtraGroupProperty);
            Update(ExtraDepartmentProperty, settings.ExtraDepartmentProperty);
            Update(UseLdapQuery, settings.UseLdapQuery);
            Update(LdapQueryType, settings.LdapQueryType);
            Update(ReplayFileGeneration, settings.ReplayFileGeneration);
        }

        private static void Update(SuperProperty<IList<KeyValuePair<string, string>>> superProperty, SuperProperty<IList<KeyValuePair<string, string>>> property)
        {
            superProperty.Set.Invoke(property.Get());
        }

        private static void Update(SuperProperty<string> target, SuperProperty<string> source)
        {
            // Skips when source is null, and does nothing when target is null.
            if (source != null)
                target?.Set(source.Get());
        }

        private static void Update(SuperProperty<bool> target, SuperProperty<bool> source)
        {
            target.Set.Invoke(source.Get());
        }

        public KeyValuePair<string, string> GetGroup(string key)
        {
            // Returns the first pair with exactly that key, or a default pair with a null key and
            // value when none matches.
            return Groups.Get().FirstOrDefault(pair => pair.Key == key);
        }

        public int IndexOfLastGroup()
        {
            // Returns -1 for an empty list; for example, three groups give 2.
            return Groups.Get().Count - 1;
        }

        public List<KeyValuePair<string, int>> IndexesOfGroups(IList keys)
        {
            return GroupListHelper.IndexesOfGroups(Groups.Get(), keys);
        }

        public bool AddGroup(string key, string value = null)
        {
            // Reads the list, lets GroupListHelper build the new one and writes it back in a
            // single Set. The return value is the helper's conflict flag.
            Groups.Set(GroupListHelper.AddGroup(Groups.Get(), key, value, out var hadConflict));
            return hadConflict;
        }

        public void RemoveGroup(string key)
        {
            // Same read-transform-write pattern: each call replaces the whole stored list rather
            // than editing one entry.
            Groups.Set(GroupListHelper.RemoveGroup(Groups.Get(), key));
        }

        public void MoveUpGroup(string key)
        {
            Groups.Set(GroupListHelper.MoveUpGroup(Groups.Get(), key));
        }

        public void MoveDownGroup(string key)
        {
            Groups.Set(GroupListHelper.MoveDownGroup(Groups.Get(), key));
        }

        public void UpdateDepartmentInGroup(string key, string department)
        {
            Groups.Set(GroupListHelper.UpdateDepartmentInGroup(Groups.Get(), key, department));
        }
    }
}
