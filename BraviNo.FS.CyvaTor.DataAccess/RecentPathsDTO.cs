/*
 * Holds one recent-paths row: the path, the machine it was recorded on and when it was created,
 * set once through the constructor.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Entities;
using Microsoft.FSharp.Control;

namespace BraviNo.FS.CyvaTor.DataAccess {
    [Serializable]
    public class RecentPathsDTO {
        internal string path;
        internal string machineName;
        internal DateTime createdDate;
        public RecentPathsDTO(string path, string machineName, DateTime createdDate) {
            this.path = path;
            this.machineName = machineName;
            this.createdDate = createdDate;
        }
    }
}
