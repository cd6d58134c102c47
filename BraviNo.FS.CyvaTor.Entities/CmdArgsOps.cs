/*
 * Builds CmdArgs records and moves them through a file. saveToFile writes the text from
 * Utils.serialize to a fresh temporary file and returns its path. readFromFile turns that file's
 * text back into a CmdArgs with Utils.deserialize.
 */
using System;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.Entities
{
    public static class CmdArgsOps
    {
        public static CmdArgs instance(string[] serviceAssemblyQualifiedNames, string path, string configFullPath, string adminUrl, int timeout, string groupName, string runtimeVer)
        {
            CmdArgs ret = new CmdArgs();
            ret._adminUrl = adminUrl;
            ret._configFullPath = configFullPath;
            ret._groupName = groupName;
            ret._path = path;
            ret._serviceAssemblyQualifiedNames = serviceAssemblyQualifiedNames;
            ret._timeout = timeout;
            ret._runtime = runtimeVer;
            return ret;
        }

        public static CmdArgs readFromFile(string file)
        {
            if (System.IO.File.Exists(file))
            {
                return BraviNo.FS.CyvaTor.Common.Utils.deserialize<CmdArgs>(System.IO.File.ReadAllText(file));
            }
            // A missing file throws a plain Exception that names the path; problems with the
            // content of an existing file are left to Utils.deserialize.
            throw new Exception("Invalid cmd args file:" + file);
        }

        /// <summary>
        /// Writes the arguments to a new temporary file for readFromFile and returns its path.
        /// </summary>
        public static string saveToFile(CmdArgs args)
        {
            // GetTempFileName creates an empty, uniquely named file that WriteAllText then
            // overwrites; nothing here deletes it afterwards.
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, BraviNo.FS.CyvaTor.Common.Utils.serialize<CmdArgs>(args));
            return file;
        }
    }
}
