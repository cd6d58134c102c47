/*
 * A named group holding a list of service entries, with additions de-duplicated by
 * assembly-qualified name and removals logged.
 */
using System.Collections.Generic;
using System.Linq;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.CS.CyvaTor.Display
{
    public class Group
    {
        /// <summary>
        /// Static and not read-only, so it is shared by all callers and can be reassigned.
        /// </summary>
        public static string DefaultGroupID = "My Services";
        public string Name { get; set; }
        public List<GroupServiceItem> Services { get; set; }

        public Group()
        {
            Name = "";
            Services = new List<GroupServiceItem>();
        }
        public Group(string groupName)
            : this()
        {
            // The name is trimmed, so a null name throws here.
            Name = groupName.Trim();
        }

        public void AddGroupServiceItem(GroupServiceItem g)
        {
            // Names compare after trimming both sides, so "Svc, Asm" and "Svc, Asm " count as the
            // same service and the second is not added.
            bool hasItem = Services.
                    FirstOrDefault(g2 => g2.AssemblyQualifiedName.Trim() == g.AssemblyQualifiedName.Trim()) != null;
            if (!hasItem)
            {
                Services.Add(g);
            }
        }

        public void RemoveGroupServiceItem(GroupServiceItem thisItem)
        {
            if (thisItem != null)
            {
                Services.Remove(thisItem);
                // Logged whenever the item is non-null, whether or not it was actually in the
                // list.
                Logger.logInfo(string.Format("Service {0} {1} was removed from the {2} group.", thisItem.Name, thisItem.Version, Name));
            }
        }
    }
}
