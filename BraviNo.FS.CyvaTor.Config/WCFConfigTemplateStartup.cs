/*
 * Two WCF configuration file templates and a port range are built once, when the class is first
 * used. The static constructor appends lines to two StringBuilders and snapshots each into a
 * template string. It then reads the portRange app setting and parses it into portMin and portMax,
 * falling back to 1000 to 9999, and finally creates the shared template writer. The REST template
 * holds one webHttpBinding endpoint; the default template holds net.tcp, basic HTTP, named-pipe,
 * WS-HTTP and metadata endpoints. Brace tokens such as {ServiceClass}, {ServiceContract},
 * {MachineName}, {httpPort} and {tcpPort} are left as literal text here.
 */
namespace BraviNo.FS.CyvaTor.Config {
  using System;
  using System.Diagnostics;
  using System.Configuration;
  using System.Text;
  
  /// <summary>
  /// Every field except initState is static readonly and is assigned only in the static
  /// constructor. The runtime runs that constructor once, before any field is read, so all values
  /// stay fixed for the life of the application domain. An exception thrown there makes this and
  /// every later access fail with TypeInitializationException.
  /// </summary>
  internal static class WCFConfigTemplateStartup {
    /// <summary>
    /// Complete REST configuration text, taken from restConfigBuilder after its last line is
    /// appended; the builder is not touched afterwards. DebuggerBrowsable Never only hides the
    /// field from debugger variable windows.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly string restConfigTemplate;
    
    /// <summary>
    /// Builder for the REST template; it is filled in the static constructor and not changed
    /// afterwards.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restConfigBuilder;
    
    /// <summary>
    /// AppendLine returns the builder it was called on, so restLine01 through restLine34 all
    /// reference restConfigBuilder itself, not single lines; after construction each of them holds
    /// the whole REST text.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine01;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine02;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine03;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine04;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine05;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine06;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine07;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine08;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine09;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine10;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine11;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine12;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine13;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine14;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine15;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine16;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine17;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine18;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine19;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine20;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine21;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine22;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine23;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine24;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine25;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine26;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine27;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine28;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine29;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine30;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine31;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine32;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine33;
    
    /// <summary>
    /// Last of the REST line fields; it is set by appending the closing configuration tag, just
    /// before restConfigTemplate is taken.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine34;
    
    /// <summary>
    /// Complete default configuration text with five endpoints, taken from defaultConfigBuilder
    /// after its last line is appended.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly string defaultConfigTemplate;
    
    /// <summary>
    /// Builder for the default template, kept separate from restConfigBuilder so the two texts
    /// never mix.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultConfigBuilder;
    
    /// <summary>
    /// As with the REST fields, defaultLine01 through defaultLine95 all reference
    /// defaultConfigBuilder, because each AppendLine returns it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine01;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine02;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine03;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine04;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine05;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine06;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine07;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine08;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine09;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine10;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine11;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine12;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine13;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine14;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine15;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine16;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine17;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine18;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine19;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine20;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine21;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine22;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine23;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine24;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine25;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine26;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine27;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine28;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine29;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine30;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine31;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine32;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine33;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine34;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine35;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine36;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine37;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine38;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine39;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine40;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine41;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine42;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine43;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine44;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine45;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine46;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine47;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine48;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine49;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine50;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine51;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine52;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine53;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine54;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine55;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine56;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine57;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine58;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine59;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine60;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine61;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine62;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine63;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine64;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine65;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine66;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine67;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine68;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine69;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine70;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine71;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine72;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine73;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine74;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine75;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine76;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine77;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine78;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine79;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine80;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine81;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine82;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine83;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine84;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine85;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine86;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine87;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine88;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine89;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine90;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine91;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine92;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine93;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine94;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultLine95;
    
    /// <summary>
    /// Lower and upper port bounds in the order written in the setting, or (1000, 9999) when the
    /// setting is absent or is not two digit runs joined by one hyphen.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Tuple<int,int> portRange;
    
    /// <summary>
    /// The raw portRange app setting with every space removed; an absent key is treated as text
    /// that fails the pattern.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly string portRangeSetting;
    
    /// <summary>
    /// portMin and portMax copy portRange.Item1 and Item2, so callers need not unpack the tuple.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int portMin;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int portMax;
    
    /// <summary>
    /// The shared IWCFConfigTemplate, created once after the templates and port bounds are set.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly IWCFConfigTemplate template;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int initState;
    
    /// <summary>
    /// Each template string is taken only after its builder is complete, and portRange is parsed
    /// before portMin and portMax read it. The setting is read only here, so editing the
    /// configuration file later has no effect until a new application domain loads the class.
    /// </summary>
    static WCFConfigTemplateStartup() {
      string emptyText = "";
      // Each AppendLine adds its text followed by Environment.NewLine, so line endings follow the
      // platform.
      restConfigBuilder = new StringBuilder(emptyText);
      // This must stay the first text appended: XML parsers reject an XML declaration preceded by
      // anything, even whitespace.
      restLine01 = restConfigBuilder.AppendLine("<?xml version=\"1.0\"?>");
      restLine02 = restConfigBuilder.AppendLine("<configuration>");
      // The system.web section turns custom error pages off and compiles in debug mode; it applies
      // only where ASP.NET reads this file.
      restLine03 = restConfigBuilder.AppendLine("  <system.web>");
      restLine04 = restConfigBuilder.AppendLine("    <customErrors mode=\"Off\"></customErrors>");
      restLine05 = restConfigBuilder.AppendLine("    <compilation debug=\"true\" />");
      restLine06 = restConfigBuilder.AppendLine("  </system.web>");
      restLine07 = restConfigBuilder.AppendLine("  <system.serviceModel>");
      restLine08 = restConfigBuilder.AppendLine("    <bindings>");
      restLine09 = restConfigBuilder.AppendLine("      <webHttpBinding>");
      // The name default_webHttp is what bindingConfiguration on the endpoint below refers to;
      // renaming one requires renaming the other.
      restLine10 = restConfigBuilder.AppendLine("        <binding name=\"default_webHttp\">");
      // Security mode None means no transport or message security on this binding.
      restLine11 = restConfigBuilder.AppendLine("          <security mode=\"None\" />");
      restLine12 = restConfigBuilder.AppendLine("        </binding>");
      restLine13 = restConfigBuilder.AppendLine("      </webHttpBinding>");
      restLine14 = restConfigBuilder.AppendLine("    </bindings>");
      restLine15 = restConfigBuilder.AppendLine("    <services>");
      // WCF matches the service element's name to the service type's configuration name, by
      // default its full name, so {ServiceClass} has to become that exact name.
      restLine16 = restConfigBuilder.AppendLine("      <service name=\"{ServiceClass}\">");
      // An empty address places the endpoint at the base address itself, and RESTBehavior must
      // match the behavior name under endpointBehaviors. The tag continues on the next appended
      // line, which closes it with the contract.
      restLine17 = restConfigBuilder.AppendLine("        <endpoint address=\"\" behaviorConfiguration=\"RESTBehavior\" binding=\"webHttpBinding\"   bindingConfiguration=\"default_webHttp\" ");
      restLine18 = restConfigBuilder.AppendLine("          contract=\"{ServiceContract}\" />");
      restLine19 = restConfigBuilder.AppendLine("        <host>");
      restLine20 = restConfigBuilder.AppendLine("          <baseAddresses>");
      restLine21 = restConfigBuilder.AppendLine("            <add baseAddress=\"http://{MachineName}:{httpPort}/cyvator\" />");
      restLine22 = restConfigBuilder.AppendLine("          </baseAddresses>");
      restLine23 = restConfigBuilder.AppendLine("        </host>");
      restLine24 = restConfigBuilder.AppendLine("      </service>");
      restLine25 = restConfigBuilder.AppendLine("    </services>");
      restLine26 = restConfigBuilder.AppendLine("    <behaviors>");
      restLine27 = restConfigBuilder.AppendLine("      <endpointBehaviors>");
      restLine28 = restConfigBuilder.AppendLine("        <behavior name=\"RESTBehavior\">");
      // webHttp makes the endpoint dispatch plain HTTP requests by URI and verb rather than SOAP
      // messages.
      restLine29 = restConfigBuilder.AppendLine("          <webHttp />");
      restLine30 = restConfigBuilder.AppendLine("        </behavior>");
      restLine31 = restConfigBuilder.AppendLine("      </endpointBehaviors>");
      restLine32 = restConfigBuilder.AppendLine("    </behaviors>");
      restLine33 = restConfigBuilder.AppendLine("  </system.serviceModel>");
      restLine34 = restConfigBuilder.AppendLine("</configuration>");
      // Snapshot of the complete REST text; restConfigBuilder is not appended to after this.
      restConfigTemplate = restConfigBuilder.ToString();
      defaultConfigBuilder = new StringBuilder(emptyText);
      defaultLine01 = defaultConfigBuilder.AppendLine("<?xml version=\"1.0\"?>");
      defaultLine02 = defaultConfigBuilder.AppendLine("<configuration>  ");
      defaultLine03 = defaultConfigBuilder.AppendLine("  <system.serviceModel>   ");
      // performanceCounters ServiceOnly turns on WCF performance counters at the service level
      // only, not per endpoint or operation.
      defaultLine04 = defaultConfigBuilder.AppendLine("    <diagnostics performanceCounters=\"ServiceOnly\" />");
      defaultLine05 = defaultConfigBuilder.AppendLine("    <services>");
      // default_Behavior must match the behavior name under serviceBehaviors; the same
      // {ServiceClass} naming rule holds as in the REST template.
      defaultLine06 = defaultConfigBuilder.AppendLine("      <service behaviorConfiguration=\"default_Behavior\" name=\"{ServiceClass}\">");
      defaultLine07 = defaultConfigBuilder.AppendLine("        <endpoint address=\"tcp\" ");
      defaultLine08 = defaultConfigBuilder.AppendLine("                  binding=\"netTcpBinding\" ");
      // Each bindingConfiguration must name a binding of the same type in the bindings section, or
      // the service fails to open.
      defaultLine09 = defaultConfigBuilder.AppendLine("                  bindingConfiguration=\"default_netTcp\"");
      defaultLine10 = defaultConfigBuilder.AppendLine("                  name=\"net\" ");
      defaultLine11 = defaultConfigBuilder.AppendLine("                  contract=\"{ServiceContract}\" />");
      defaultLine12 = defaultConfigBuilder.AppendLine("        <endpoint address=\"basic\" ");
      defaultLine13 = defaultConfigBuilder.AppendLine("                  binding=\"basicHttpBinding\" ");
      defaultLine14 = defaultConfigBuilder.AppendLine("                  bindingConfiguration=\"default_basicHttp\"");
      defaultLine15 = defaultConfigBuilder.AppendLine("                  name=\"basic\" ");
      defaultLine16 = defaultConfigBuilder.AppendLine("                  contract=\"{ServiceContract}\" />");
      defaultLine17 = defaultConfigBuilder.AppendLine("        <endpoint address=\"pipe\" ");
      defaultLine18 = defaultConfigBuilder.AppendLine("                  binding=\"netNamedPipeBinding\" ");
      defaultLine19 = defaultConfigBuilder.AppendLine("                  bindingConfiguration=\"default_netPipe\"");
      defaultLine20 = defaultConfigBuilder.AppendLine("                  name=\"netPipe\" ");
      defaultLine21 = defaultConfigBuilder.AppendLine("                  contract=\"{ServiceContract}\" />");
      // wsHttpBinding also uses the http base, at /cyvator/ws, so the basic, ws and mex endpoints
      // share one port.
      defaultLine22 = defaultConfigBuilder.AppendLine("        <endpoint address=\"ws\" ");
      defaultLine23 = defaultConfigBuilder.AppendLine("                  binding=\"wsHttpBinding\" ");
      defaultLine24 = defaultConfigBuilder.AppendLine("                  bindingConfiguration=\"default_wsHttp\"");
      defaultLine25 = defaultConfigBuilder.AppendLine("                  name=\"ws\" ");
      defaultLine26 = defaultConfigBuilder.AppendLine("                  contract=\"{ServiceContract}\" />");
      // The metadata endpoint uses the IMetadataExchange contract and an empty
      // bindingConfiguration, so mexHttpBinding runs with its default settings.
      defaultLine27 = defaultConfigBuilder.AppendLine("        <endpoint address=\"mex\" ");
      defaultLine28 = defaultConfigBuilder.AppendLine("                  binding=\"mexHttpBinding\" ");
      defaultLine29 = defaultConfigBuilder.AppendLine("                  bindingConfiguration=\"\"");
      defaultLine30 = defaultConfigBuilder.AppendLine("                  name=\"mex\" ");
      defaultLine31 = defaultConfigBuilder.AppendLine("                  contract=\"IMetadataExchange\" />");
      // httpGetEnabled needs an http base address, which the first base address below provides;
      // without it the service fails to open.
      defaultLine32 = defaultConfigBuilder.AppendLine("        <host>");
      // includeExceptionDetailInFaults sends server exception details to clients inside fault
      // messages.
      defaultLine33 = defaultConfigBuilder.AppendLine("          <baseAddresses>");
      // WCF allows at most one base address per scheme; these three cover http, net.tcp and
      // net.pipe once each.
      defaultLine34 = defaultConfigBuilder.AppendLine("            <add baseAddress=\"http://{MachineName}:{httpPort}/cyvator\" />");
      defaultLine35 = defaultConfigBuilder.AppendLine("            <add baseAddress=\"net.tcp://{MachineName}:{tcpPort}/cyvator\" />");
      defaultLine36 = defaultConfigBuilder.AppendLine("            <add baseAddress=\"net.pipe://{MachineName}/cyvator\" />");
      defaultLine37 = defaultConfigBuilder.AppendLine("          </baseAddresses>");
      defaultLine38 = defaultConfigBuilder.AppendLine("        </host>");
      defaultLine39 = defaultConfigBuilder.AppendLine("      </service>");
      defaultLine40 = defaultConfigBuilder.AppendLine("    </services>");
      defaultLine41 = defaultConfigBuilder.AppendLine("    <behaviors>");
      defaultLine42 = defaultConfigBuilder.AppendLine("      <serviceBehaviors>");
      defaultLine43 = defaultConfigBuilder.AppendLine("        <behavior name=\"default_Behavior\">");
      defaultLine44 = defaultConfigBuilder.AppendLine("          <serviceMetadata httpGetEnabled=\"true\" httpsGetEnabled=\"false\"/>");
      defaultLine45 = defaultConfigBuilder.AppendLine("          <serviceDebug includeExceptionDetailInFaults=\"true\"/>");
      defaultLine46 = defaultConfigBuilder.AppendLine("        </behavior>");
      defaultLine47 = defaultConfigBuilder.AppendLine("      </serviceBehaviors>");
      defaultLine48 = defaultConfigBuilder.AppendLine("    </behaviors>");
      defaultLine49 = defaultConfigBuilder.AppendLine("    <bindings>");
      defaultLine50 = defaultConfigBuilder.AppendLine("      <basicHttpBinding>");
      // In buffered transfer mode WCF requires maxBufferSize to equal maxReceivedMessageSize, so
      // these values are identical here and in the pipe and tcp bindings; change them together.
      defaultLine51 = defaultConfigBuilder.AppendLine("        <binding name=\"default_basicHttp\" ");
      defaultLine52 = defaultConfigBuilder.AppendLine("                 maxBufferSize=\"524288\" ");
      defaultLine53 = defaultConfigBuilder.AppendLine("                 maxBufferPoolSize=\"524288\" ");
      defaultLine54 = defaultConfigBuilder.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      // readerQuotas cap the length of any string and array read from an incoming message; larger
      // content fails while the message is read.
      defaultLine55 = defaultConfigBuilder.AppendLine("          <readerQuotas ");
      defaultLine56 = defaultConfigBuilder.AppendLine("                maxStringContentLength=\"81920\" ");
      defaultLine57 = defaultConfigBuilder.AppendLine("                maxArrayLength=\"81920\"/>");
      defaultLine58 = defaultConfigBuilder.AppendLine("          <security mode=\"None\" />");
      defaultLine59 = defaultConfigBuilder.AppendLine("        </binding>");
      defaultLine60 = defaultConfigBuilder.AppendLine("      </basicHttpBinding>");
      defaultLine61 = defaultConfigBuilder.AppendLine("      <netNamedPipeBinding>");
      // default_netPipe is the name the pipe endpoint's bindingConfiguration refers to.
      defaultLine62 = defaultConfigBuilder.AppendLine("        <binding name=\"default_netPipe\"");
      defaultLine63 = defaultConfigBuilder.AppendLine("                 maxBufferSize=\"524288\" ");
      defaultLine64 = defaultConfigBuilder.AppendLine("                 maxBufferPoolSize=\"524288\" ");
      defaultLine65 = defaultConfigBuilder.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      defaultLine66 = defaultConfigBuilder.AppendLine("          <readerQuotas ");
      defaultLine67 = defaultConfigBuilder.AppendLine("                 maxStringContentLength=\"81920\" ");
      defaultLine68 = defaultConfigBuilder.AppendLine("                 maxArrayLength=\"81920\"/>");
      defaultLine69 = defaultConfigBuilder.AppendLine("          <security mode=\"None\" />");
      defaultLine70 = defaultConfigBuilder.AppendLine("        </binding>");
      defaultLine71 = defaultConfigBuilder.AppendLine("      </netNamedPipeBinding>");
      defaultLine72 = defaultConfigBuilder.AppendLine("      <netTcpBinding>");
      // default_netTcp is the name the tcp endpoint's bindingConfiguration refers to; its limits
      // mirror the other bindings.
      defaultLine73 = defaultConfigBuilder.AppendLine("        <binding name=\"default_netTcp\"");
      defaultLine74 = defaultConfigBuilder.AppendLine("                 maxBufferSize=\"524288\"");
      defaultLine75 = defaultConfigBuilder.AppendLine("                 maxBufferPoolSize=\"524288\"");
      defaultLine76 = defaultConfigBuilder.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      defaultLine77 = defaultConfigBuilder.AppendLine("          <readerQuotas");
      defaultLine78 = defaultConfigBuilder.AppendLine("                 maxStringContentLength=\"81920\"");
      defaultLine79 = defaultConfigBuilder.AppendLine("                 maxArrayLength=\"81920\"/>");
      defaultLine80 = defaultConfigBuilder.AppendLine("          <security mode=\"None\" />");
      defaultLine81 = defaultConfigBuilder.AppendLine("        </binding>");
      defaultLine82 = defaultConfigBuilder.AppendLine("      </netTcpBinding>");
      defaultLine83 = defaultConfigBuilder.AppendLine("      <wsHttpBinding>");
      // wsHttpBinding has no maxBufferSize attribute, so only the pool and received-message limits
      // are set; adding maxBufferSize here would make the configuration invalid.
      defaultLine84 = defaultConfigBuilder.AppendLine("        <binding name=\"default_wsHttp\"");
      defaultLine85 = defaultConfigBuilder.AppendLine("                 maxBufferPoolSize=\"524288\"");
      defaultLine86 = defaultConfigBuilder.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      defaultLine87 = defaultConfigBuilder.AppendLine("          <readerQuotas");
      defaultLine88 = defaultConfigBuilder.AppendLine("                 maxStringContentLength=\"81920\"");
      defaultLine89 = defaultConfigBuilder.AppendLine("                 maxArrayLength=\"81920\"/>");
      defaultLine90 = defaultConfigBuilder.AppendLine("          <security mode=\"None\" />");
      defaultLine91 = defaultConfigBuilder.AppendLine("        </binding>");
      defaultLine92 = defaultConfigBuilder.AppendLine("      </wsHttpBinding>");
      defaultLine93 = defaultConfigBuilder.AppendLine("    </bindings>");
      defaultLine94 = defaultConfigBuilder.AppendLine("  </system.serviceModel>");
      defaultLine95 = defaultConfigBuilder.AppendLine("</configuration>");
      // Snapshot of the complete default text after its last line.
      defaultConfigTemplate = defaultConfigBuilder.ToString();
      // Example: a setting of " 2000 - 3000 " becomes "2000-3000". A missing key returns null,
      // which is replaced before Replace runs, so no exception occurs.
      portRangeSetting = (ConfigurationManager.AppSettings.Get("portRange") ?? "").Replace(" ", "");
      // The pattern demands one or more digits, one hyphen and one or more digits, with nothing
      // else. "2000-3000" passes; "2000", "2000-" and "-3000" fall back to 1000 to 9999.
      portRange = System.Text.RegularExpressions.Regex.IsMatch(portRangeSetting, "^[0-9]+-[0-9]+$") == false ? new Tuple<int,int>(1000, 9999) : (new Func<Tuple<int,int>>(delegate () {
        int[] bounds = (new Func<int[]>(delegate () {
          // Because the pattern allows exactly one hyphen, the split always yields two digit
          // strings here.
          string[] parts = portRangeSetting.Split("-".ToCharArray());
          // Convert.ToInt32 throws OverflowException for digit runs above 2147483647, which the
          // pattern still accepts; that exception leaves the static constructor and fails the
          // class initialization.
          Func<string,int> convFunc = (string s) => Convert.ToInt32(s);
          if (parts == null) throw new ArgumentNullException("array");
          int[] numbers = new int[parts.Length];
          int index = 0;
          // With two parts lastIndex is 1, so the loop converts index 0 and then index 1 and stops
          // when index reaches 2.
          int lastIndex = parts.Length - 1;
          if (lastIndex >= index) {
            do {
              numbers[index] = convFunc(parts[index]);
              index = index + 1;
            } while (index != lastIndex + 1);
          }
          return numbers;
        }))();
        // The first number becomes Item1 and the second Item2, exactly as written in the setting.
        return new Tuple<int,int>(bounds[0], bounds[1]);
      }))();
      portMin = portRange.Item1;
      portMax = portRange.Item2;
      // Created last, after every other assigned static field here has its value.
      template = new WCFConfigTemplateOps.ConfigTemplateWriter();
    }
    
  }
}
