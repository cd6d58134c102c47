/*
 * Holds one stored service configuration row, filled once through the constructor. Its fields are
 * internal, with no public accessors.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Entities;
using Microsoft.FSharp.Control;

namespace BraviNo.FS.CyvaTor.DataAccess {
    [Serializable]
    public class StoredServiceConfigDTO {
        internal DateTime updatedDate;
        internal string svcVersion;
        internal string svcQualified;
        internal string svcName;
        internal string savedBy;
        internal int id;
        internal string desc;
        internal DateTime createdDate;
        internal string content;
        /// <summary>
        /// The parameters follow the StoredServiceConfig column order: ID, service name, version,
        /// qualified name, content, description, saved by, created and updated. The values of a row
        /// can therefore be passed in column order, although the fields are declared in a different
        /// order.
        /// </summary>
        public StoredServiceConfigDTO(int id, string svcName, string svcVersion, string svcQualified, string content, string desc, string savedBy, DateTime createdDate, DateTime updatedDate) {
            this.id = id;
            this.svcName = svcName;
            this.svcVersion = svcVersion;
            this.svcQualified = svcQualified;
            this.content = content;
            this.desc = desc;
            this.savedBy = savedBy;
            this.createdDate = createdDate;
            this.updatedDate = updatedDate;
        }
    }
}
