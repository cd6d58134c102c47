/*
 * Turns plugin configuration objects into PluginXmlData records by serializing each one to XML and
 * keeping the parsed root element. createFrom and createFrom2 accept the same three values in
 * different tuple orders and both map through mapper, keeping the input order.
 */
using System;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Config;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public static partial class PluginXmlDataOps
  {
    /// <summary>One manifest's plugins matched to a service: the manifest file and its plugins' document element.</summary>
    internal static PluginXmlData mapper(Config.Plugins plugins, string file, string svc)
    {
      // The file name fills both of the first two fields; if tryParseXml returns no document,
      // reading Value throws.
      return new PluginXmlData(file, file, BraviNo.FS.CyvaTor.Common.Utils.tryParseXml(BraviNo.FS.CyvaTor.Common.Utils.serialize(plugins)).Value.DocumentElement);
    }

    internal static PluginXmlData mapper2(string file, Config.Plugins plugins, string svc)
    {
      return mapper(plugins, file, svc);
    }

    public static PluginXmlData[] createFrom(
      Tuple<Config.Plugins, string, string>[] instances)
    {
      // A null array throws ArgumentNullException named array; an empty array gives an empty
      // result.
      if (instances == null) throw new ArgumentNullException("array");
      int length = instances.Length;
      var result = new PluginXmlData[length];
      for (int i = 0; i <= length - 1; ++i)
      {
        var instance = instances[i];
        result[i] = PluginXmlDataOps.mapper(instance.Item1, instance.Item2, instance.Item3);
      }
      return result;
    }

    public static PluginXmlData[] createFrom2(
      Tuple<string, Config.Plugins, string>[] instances)
    {
      if (instances == null) throw new ArgumentNullException("array");
      int length = instances.Length;
      var result = new PluginXmlData[length];
      for (int i = 0; i <= length - 1; ++i)
      {
        var instance = instances[i];
        result[i] = PluginXmlDataOps.mapper2(instance.Item1, instance.Item2, instance.Item3);
      }
      return result;
    }
  }
}
