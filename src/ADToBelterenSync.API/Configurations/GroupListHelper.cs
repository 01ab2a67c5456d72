/*
 * Static helpers that edit an ordered list of key/value pairs in place and return that same list.
 * Every helper finds its entry by key, and lookups use the first pair whose key matches.
 * UpdateDepartmentInGroup treats a value as a name and a department separated by ';'.
 */
using System.Collections;

namespace ADToBelterenSync.API.Configurations
{
    public static class GroupListHelper
    {
        public static List<KeyValuePair<string, int>> IndexesOfGroups(IList<KeyValuePair<string, string>> groups , IList keys)
        {
            var indexedKeys = new List<KeyValuePair<string, int>>();

            foreach (var group in groups)
            {
                // IndexOf compares key and value, so for duplicate pairs it reports the first
                // position. For example, groups [(A,x),(B,y)] with keys [B] gives [(B,1)].
                if (keys.Contains(group.Key)) indexedKeys.Add(new KeyValuePair<string, int>(group.Key, groups.IndexOf(group)));
            }

            return indexedKeys;
        }

        public static IList<KeyValuePair<string, string>>  AddGroup(IList<KeyValuePair<string, string>> groups ,string key, string? value, out bool alreadyInList)
        {
         
            // The out flag is true when the key was already present and nothing was added. A null
            // value is stored as an empty string.
            alreadyInList = true;
            if (!groups.Select(pair => pair.Key).Contains(key))
            {
                alreadyInList = false;
                groups.Add(new KeyValuePair<string, string>(key, value ?? ""));
            }

            return groups;
        }

        public static IList<KeyValuePair<string, string>> RemoveGroup(IList<KeyValuePair<string, string>> groups ,string key)
        {
            // If no key matches, FirstOrDefault gives a pair with null key and value. Remove then
            // finds nothing to remove, and the list stays unchanged.
            KeyValuePair<string, string> group = groups.FirstOrDefault(pair => pair.Key == key);
            groups.Remove(group);
            return groups;
        }

        public static IList<KeyValuePair<string,string>> MoveUpGroup(IList<KeyValuePair<string,string>> groups, string key)
        {
            KeyValuePair<string, string> group = groups.FirstOrDefault(pair => pair.Key == key);
            int groupIndex = groups.IndexOf(group);
            // This needs the entry to sit below the top. At index 0, or when the key is missing
            // (index -1), the swap reads an index out of range and throws.
            groups[groupIndex] = groups[groupIndex - 1];
            groups[groupIndex - 1] = group;

            return groups;
        }

        public static IList<KeyValuePair<string, string>> MoveDownGroup(IList<KeyValuePair<string, string>> groups,string key)
        {
            KeyValuePair<string, string> group = groups.FirstOrDefault(pair => pair.Key == key);
            int groupIndex = groups.IndexOf(group);
            groups[groupIndex] = groups[groupIndex + 1];
            groups[groupIndex + 1] = group;

            return groups;
        }

        public static IList<KeyValuePair<string, string>> UpdateDepartmentInGroup(IList<KeyValuePair<string, string>> groups, string key, string department)
        {
            KeyValuePair<string,string> group = groups.FirstOrDefault(pair => pair.Key == key);
            // Only the text before the first ';' is kept. For example, "Admins;Sales" with
            // department "HR" becomes "Admins;HR".
            String groupName = group.Value.Split(';')[0];
            int foundIndex = groups.IndexOf(group);
            groups[foundIndex] = new KeyValuePair<string, string>(key, groupName + ";" + department);
            return groups;
        }
    }
}
