/*
 * Holds a settable copy of a service's details plus an auto-start flag, filled from a
 * ServiceDetails by the second constructor; the parameterless constructor leaves every property at
 * its default.
 */
using System;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.CS.CyvaTor.Display
{
	public class GroupServiceItem
	{
		private ServiceDetails ServiceDetails { get; set; }
		public string Name { get; set; }
		public string Version { get; set; }
		public string AssemblyQualifiedName { get; set; }
		public string Path { get; set; }
		public string ConfigurationFile { get; set; }
		public bool AutoStart { get; set; }
		public string RuntimeVersion { get; set; }

		public GroupServiceItem()
		{
		}

		/// <summary>
		/// details must not be null, because its members are read directly.
		/// </summary>
		public GroupServiceItem(ServiceDetails details, bool autoStart)
		{
			ServiceDetails = details;
			AutoStart = autoStart;
			Name = details.ServiceName;
			Version = details.ServiceVersion;
			AssemblyQualifiedName = details.ServiceFullName;
			Path = details.Path;
			ConfigurationFile = details.ConfigFile;
			RuntimeVersion = details.RuntimeVersion;
		}
	}
}
