/*
 * Holds the in-memory group list for one machine and the rules for changing it. Groups are unique
 * by trimmed name, and removals and moves ignore items that aren't present. Merging moves services
 * one at a time through MoveService. ServerProject pairs a name with such a server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    public class ServerProject
    {
        public string Name { get; set; }
        public Server Server { get; set; }
        public ServerProject() { }
    }
    public class Server
    {
        private ProcessEnvironment Environment { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public List<Group> Groups { get; set; }

        /// <summary>
        /// Creates an instance of a server. 
        /// Assigns the local machine's Name and IP Address
        /// </summary>
        public Server()
        {
            Name = System.Environment.MachineName;
            IPAddress = Utils.getmachineIP();
            Groups = new List<Group>();
            // A server for the local machine starts with one default-constructed group. A server
            // built from an environment starts with no groups.
            Groups.Add(new Group());
        }

        /// <summary>
        /// Creates a server from a process environment
        /// </summary>
        /// <param name="env">Environment supplying the machine name and IP address</param>
        public Server(ProcessEnvironment env)
        {
            Name = env.MachineName;
            IPAddress = env.IPAddress;
            Groups = new List<Group>();
        }

        public void AddGroup(Group g)
        {
            // Names are compared after trimming, so adding "Sales " when "Sales" already exists is
            // silently ignored.
            bool GroupAlreadyExists = Groups.FirstOrDefault(g2 => g2.Name.Trim() == g.Name.Trim()) != null;
            if (!GroupAlreadyExists)
            {
                Groups.Add(g);
            }
        }

        public void RemoveGroup(Group thisGroup)
        {
            if (thisGroup != null)
            {
                // Removal goes through List.Remove, so only an entry equal to this object is
                // dropped; a different group object with the same name stays.
                Groups.Remove(thisGroup);
                Logger.logDebug(string.Format("Group {0} was removed", thisGroup.Name));
            }
        }

        void MoveService(Group from, Group To, GroupServiceItem svcToMove)
        {
            // A service that is not in the source group is left alone, so a repeated or stale move
            // does nothing.
            if (from.Services.Contains(svcToMove))
            {
                from.RemoveGroupServiceItem(svcToMove);
                To.AddGroupServiceItem(svcToMove);
            }
        }

        public void MergeGroups(Group from, Group To)
        {
            if (from.Services.Count > 0)
            {
                // The loop runs over a copy because MoveService calls RemoveGroupServiceItem on
                // the source while the loop is running.
                GroupServiceItem[] itemsToMove = from.Services.ToArray();
                foreach (GroupServiceItem gsi in itemsToMove)
                {
                    MoveService(from, To, gsi);
                }
            }
            else
            {
                // An empty source group is not an error; the merge is skipped and only logged.
                Logger.logDebug(string.Format("Unable to merge {0} to {1}. {0} is empty", from.Name, To.Name));
            }
        }
    }
}
