using System;
using System.Linq;

namespace BraviNo.FS.CyvaTor.Common
{
    public static class SystemArgs
    {
        /// <summary>This program's arguments, as a command line for the program it starts.</summary>
        public static string ToCommandLine()
        {
            return string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => "\"" + a + "\""));
        }
    }

    public interface IFrameworkReader
    {
        bool IsFramework4Installed();
    }

    public static class FrameworkReaderOps
    {
        /// <summary>.NET 4 is there when this program runs on it.</summary>
        sealed class FrameworkReader : IFrameworkReader
        {
            public bool IsFramework4Installed()
            {
                return Environment.Version.Major >= 4;
            }
        }

        public static readonly IFrameworkReader instance = new FrameworkReader();
    }
}
