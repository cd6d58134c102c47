namespace BraviNo.FS.CyvaTor.Config {
  using System;
  using System.Diagnostics;
  using System.Configuration;
  using System.Text;
  
  internal static class WCFConfigTemplateStartup {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly string restConfigTemplate;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restConfigBuilder;
    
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
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder restLine34;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly string defaultConfigTemplate;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringBuilder defaultConfigBuilder;
    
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
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Tuple<int,int> portRange;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly string portRangeSetting;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int minPort;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly int maxPort;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly IWCFConfigTemplate configTemplate;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int initState;
    
    static WCFConfigTemplateStartup() {
      string s1 = "";
      restConfigBuilder = new StringBuilder(s1);
      restLine01 = WCFConfigTemplateOps.kr.AppendLine("<?xml version=\"1.0\"?>");
      restLine02 = WCFConfigTemplateOps.kr.AppendLine("<configuration>");
      restLine03 = WCFConfigTemplateOps.kr.AppendLine("  <system.web>");
      restLine04 = WCFConfigTemplateOps.kr.AppendLine("    <customErrors mode=\"Off\"></customErrors>");
      restLine05 = WCFConfigTemplateOps.kr.AppendLine("    <compilation debug=\"true\" />");
      restLine06 = WCFConfigTemplateOps.kr.AppendLine("  </system.web>");
      restLine07 = WCFConfigTemplateOps.kr.AppendLine("  <system.serviceModel>");
      restLine08 = WCFConfigTemplateOps.kr.AppendLine("    <bindings>");
      restLine09 = WCFConfigTemplateOps.kr.AppendLine("      <webHttpBinding>");
      restLine10 = WCFConfigTemplateOps.kr.AppendLine("        <binding name=\"default_webHttp\">");
      restLine11 = WCFConfigTemplateOps.kr.AppendLine("          <security mode=\"None\" />");
      restLine12 = WCFConfigTemplateOps.kr.AppendLine("        </binding>");
      restLine13 = WCFConfigTemplateOps.kr.AppendLine("      </webHttpBinding>");
      restLine14 = WCFConfigTemplateOps.kr.AppendLine("    </bindings>");
      restLine15 = WCFConfigTemplateOps.kr.AppendLine("    <services>");
      restLine16 = WCFConfigTemplateOps.kr.AppendLine("      <service name=\"{ServiceClass}\">");
      restLine17 = WCFConfigTemplateOps.kr.AppendLine("        <endpoint address=\"\" behaviorConfiguration=\"RESTBehavior\" binding=\"webHttpBinding\"   bindingConfiguration=\"default_webHttp\" ");
      restLine18 = WCFConfigTemplateOps.kr.AppendLine("          contract=\"{ServiceContract}\" />");
      restLine19 = WCFConfigTemplateOps.kr.AppendLine("        <host>");
      restLine20 = WCFConfigTemplateOps.kr.AppendLine("          <baseAddresses>");
      restLine21 = WCFConfigTemplateOps.kr.AppendLine("            <add baseAddress=\"http://{MachineName}:{httpPort}/cyvator\" />");
      restLine22 = WCFConfigTemplateOps.kr.AppendLine("          </baseAddresses>");
      restLine23 = WCFConfigTemplateOps.kr.AppendLine("        </host>");
      restLine24 = WCFConfigTemplateOps.kr.AppendLine("      </service>");
      restLine25 = WCFConfigTemplateOps.kr.AppendLine("    </services>");
      restLine26 = WCFConfigTemplateOps.kr.AppendLine("    <behaviors>");
      restLine27 = WCFConfigTemplateOps.kr.AppendLine("      <endpointBehaviors>");
      restLine28 = WCFConfigTemplateOps.kr.AppendLine("        <behavior name=\"RESTBehavior\">");
      restLine29 = WCFConfigTemplateOps.kr.AppendLine("          <webHttp />");
      restLine30 = WCFConfigTemplateOps.kr.AppendLine("        </behavior>");
      restLine31 = WCFConfigTemplateOps.kr.AppendLine("      </endpointBehaviors>");
      restLine32 = WCFConfigTemplateOps.kr.AppendLine("    </behaviors>");
      restLine33 = WCFConfigTemplateOps.kr.AppendLine("  </system.serviceModel>");
      restLine34 = WCFConfigTemplateOps.kr.AppendLine("</configuration>");
      restConfigTemplate = WCFConfigTemplateOps.kr.ToString();
      defaultConfigBuilder = new StringBuilder(s1);
      defaultLine01 = WCFConfigTemplateOps.ma.AppendLine("<?xml version=\"1.0\"?>");
      defaultLine02 = WCFConfigTemplateOps.ma.AppendLine("<configuration>  ");
      defaultLine03 = WCFConfigTemplateOps.ma.AppendLine("  <system.serviceModel>   ");
      defaultLine04 = WCFConfigTemplateOps.ma.AppendLine("    <diagnostics performanceCounters=\"ServiceOnly\">");
      defaultLine05 = WCFConfigTemplateOps.ma.AppendLine("    <services>");
      defaultLine06 = WCFConfigTemplateOps.ma.AppendLine("      <service behaviorConfiguration=\"default_Behavior\" name=\"{ServiceClass}\">");
      defaultLine07 = WCFConfigTemplateOps.ma.AppendLine("        <endpoint address=\"tcp\" ");
      defaultLine08 = WCFConfigTemplateOps.ma.AppendLine("                  binding=\"netTcpBinding\" ");
      defaultLine09 = WCFConfigTemplateOps.ma.AppendLine("                  bindingConfiguration=\"default_netTcp\"");
      defaultLine10 = WCFConfigTemplateOps.ma.AppendLine("                  name=\"net\" ");
      defaultLine11 = WCFConfigTemplateOps.ma.AppendLine("                  contract=\"{ServiceContract}\" />");
      defaultLine12 = WCFConfigTemplateOps.ma.AppendLine("        <endpoint address=\"basic\" ");
      defaultLine13 = WCFConfigTemplateOps.ma.AppendLine("                  binding=\"basicHttpBinding\" ");
      defaultLine14 = WCFConfigTemplateOps.ma.AppendLine("                  bindingConfiguration=\"default_basicHttp\"");
      defaultLine15 = WCFConfigTemplateOps.ma.AppendLine("                  name=\"basic\" ");
      defaultLine16 = WCFConfigTemplateOps.ma.AppendLine("                  contract=\"{ServiceContract}\" />");
      defaultLine17 = WCFConfigTemplateOps.ma.AppendLine("        <endpoint address=\"pipe\" ");
      defaultLine18 = WCFConfigTemplateOps.ma.AppendLine("                  binding=\"netNamedPipeBinding\" ");
      defaultLine19 = WCFConfigTemplateOps.ma.AppendLine("                  bindingConfiguration=\"default_netPipe\"");
      defaultLine20 = WCFConfigTemplateOps.ma.AppendLine("                  name=\"netPipe\" ");
      defaultLine21 = WCFConfigTemplateOps.ma.AppendLine("                  contract=\"{ServiceContract}\" />");
      defaultLine22 = WCFConfigTemplateOps.ma.AppendLine("        <endpoint address=\"ws\" ");
      defaultLine23 = WCFConfigTemplateOps.ma.AppendLine("                  binding=\"wsHttpBinding\" ");
      defaultLine24 = WCFConfigTemplateOps.ma.AppendLine("                  bindingConfiguration=\"default_wsHttp\"");
      defaultLine25 = WCFConfigTemplateOps.ma.AppendLine("                  name=\"ws\" ");
      defaultLine26 = WCFConfigTemplateOps.ma.AppendLine("                  contract=\"{ServiceContract}\" />");
      defaultLine27 = WCFConfigTemplateOps.ma.AppendLine("        <endpoint address=\"mex\" ");
      defaultLine28 = WCFConfigTemplateOps.ma.AppendLine("                  binding=\"mexHttpBinding\" ");
      defaultLine29 = WCFConfigTemplateOps.ma.AppendLine("                  bindingConfiguration=\"\"");
      defaultLine30 = WCFConfigTemplateOps.ma.AppendLine("                  name=\"mex\" ");
      defaultLine31 = WCFConfigTemplateOps.ma.AppendLine("                  contract=\"IMetadataExchange\" />");
      defaultLine32 = WCFConfigTemplateOps.ma.AppendLine("        <host>");
      defaultLine33 = WCFConfigTemplateOps.ma.AppendLine("          <baseAddresses>");
      defaultLine34 = WCFConfigTemplateOps.ma.AppendLine("            <add baseAddress=\"http://{MachineName}:{httpPort}/cyvator\" />");
      defaultLine35 = WCFConfigTemplateOps.ma.AppendLine("            <add baseAddress=\"net.tcp://{MachineName}:{tcpPort}/cyvator\" />");
      defaultLine36 = WCFConfigTemplateOps.ma.AppendLine("            <add baseAddress=\"net.pipe://{MachineName}/cyvator\" />");
      defaultLine37 = WCFConfigTemplateOps.ma.AppendLine("          </baseAddresses>");
      defaultLine38 = WCFConfigTemplateOps.ma.AppendLine("        </host>");
      defaultLine39 = WCFConfigTemplateOps.ma.AppendLine("      </service>");
      defaultLine40 = WCFConfigTemplateOps.ma.AppendLine("    </services>");
      defaultLine41 = WCFConfigTemplateOps.ma.AppendLine("    <behaviors>");
      defaultLine42 = WCFConfigTemplateOps.ma.AppendLine("      <serviceBehaviors>");
      defaultLine43 = WCFConfigTemplateOps.ma.AppendLine("        <behavior name=\"default_Behavior\">");
      defaultLine44 = WCFConfigTemplateOps.ma.AppendLine("          <serviceMetadata httpGetEnabled=\"true\" httpsGetEnabled=\"false\"/>");
      defaultLine45 = WCFConfigTemplateOps.ma.AppendLine("          <serviceDebug includeExceptionDetailInFaults=\"true\"/>");
      defaultLine46 = WCFConfigTemplateOps.ma.AppendLine("        </behavior>");
      defaultLine47 = WCFConfigTemplateOps.ma.AppendLine("      </serviceBehaviors>");
      defaultLine48 = WCFConfigTemplateOps.ma.AppendLine("    </behaviors>");
      defaultLine49 = WCFConfigTemplateOps.ma.AppendLine("    <bindings>");
      defaultLine50 = WCFConfigTemplateOps.ma.AppendLine("      <basicHttpBinding>");
      defaultLine51 = WCFConfigTemplateOps.ma.AppendLine("        <binding name=\"default_basicHttp\" ");
      defaultLine52 = WCFConfigTemplateOps.ma.AppendLine("                 maxBufferSize=\"524288\" ");
      defaultLine53 = WCFConfigTemplateOps.ma.AppendLine("                 maxBufferPoolSize=\"524288\" ");
      defaultLine54 = WCFConfigTemplateOps.ma.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      defaultLine55 = WCFConfigTemplateOps.ma.AppendLine("          <readerQuotas ");
      defaultLine56 = WCFConfigTemplateOps.ma.AppendLine("                maxStringContentLength=\"81920\" ");
      defaultLine57 = WCFConfigTemplateOps.ma.AppendLine("                maxArrayLength=\"81920\"/>");
      defaultLine58 = WCFConfigTemplateOps.ma.AppendLine("          <security mode=\"None\" />");
      defaultLine59 = WCFConfigTemplateOps.ma.AppendLine("        </binding>");
      defaultLine60 = WCFConfigTemplateOps.ma.AppendLine("      </basicHttpBinding>");
      defaultLine61 = WCFConfigTemplateOps.ma.AppendLine("      <netNamedPipeBinding>");
      defaultLine62 = WCFConfigTemplateOps.ma.AppendLine("        <binding name=\"default_netPipe\"");
      defaultLine63 = WCFConfigTemplateOps.ma.AppendLine("                 maxBufferSize=\"524288\" ");
      defaultLine64 = WCFConfigTemplateOps.ma.AppendLine("                 maxBufferPoolSize=\"524288\" ");
      defaultLine65 = WCFConfigTemplateOps.ma.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      defaultLine66 = WCFConfigTemplateOps.ma.AppendLine("          <readerQuotas ");
      defaultLine67 = WCFConfigTemplateOps.ma.AppendLine("                 maxStringContentLength=\"81920\" ");
      defaultLine68 = WCFConfigTemplateOps.ma.AppendLine("                 maxArrayLength=\"81920\"/>");
      defaultLine69 = WCFConfigTemplateOps.ma.AppendLine("          <security mode=\"None\" />");
      defaultLine70 = WCFConfigTemplateOps.ma.AppendLine("        </binding>");
      defaultLine71 = WCFConfigTemplateOps.ma.AppendLine("      </netNamedPipeBinding>");
      defaultLine72 = WCFConfigTemplateOps.ma.AppendLine("      <netTcpBinding>");
      defaultLine73 = WCFConfigTemplateOps.ma.AppendLine("        <binding name=\"default_netTcp\"");
      defaultLine74 = WCFConfigTemplateOps.ma.AppendLine("                 maxBufferSize=\"524288\"");
      defaultLine75 = WCFConfigTemplateOps.ma.AppendLine("                 maxBufferPoolSize=\"524288\"");
      defaultLine76 = WCFConfigTemplateOps.ma.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      defaultLine77 = WCFConfigTemplateOps.ma.AppendLine("          <readerQuotas");
      defaultLine78 = WCFConfigTemplateOps.ma.AppendLine("                 maxStringContentLength=\"81920\"");
      defaultLine79 = WCFConfigTemplateOps.ma.AppendLine("                 maxArrayLength=\"81920\"/>");
      defaultLine80 = WCFConfigTemplateOps.ma.AppendLine("          <security mode=\"None\" />");
      defaultLine81 = WCFConfigTemplateOps.ma.AppendLine("        </binding>");
      defaultLine82 = WCFConfigTemplateOps.ma.AppendLine("      </netTcpBinding>");
      defaultLine83 = WCFConfigTemplateOps.ma.AppendLine("      <wsHttpBinding>");
      defaultLine84 = WCFConfigTemplateOps.ma.AppendLine("        <binding name=\"default_wsHttp\"");
      defaultLine85 = WCFConfigTemplateOps.ma.AppendLine("                 maxBufferPoolSize=\"524288\"");
      defaultLine86 = WCFConfigTemplateOps.ma.AppendLine("                 maxReceivedMessageSize=\"524288\">");
      defaultLine87 = WCFConfigTemplateOps.ma.AppendLine("          <readerQuotas");
      defaultLine88 = WCFConfigTemplateOps.ma.AppendLine("                 maxStringContentLength=\"81920\"");
      defaultLine89 = WCFConfigTemplateOps.ma.AppendLine("                 maxArrayLength=\"81920\"/>");
      defaultLine90 = WCFConfigTemplateOps.ma.AppendLine("          <security mode=\"None\" />");
      defaultLine91 = WCFConfigTemplateOps.ma.AppendLine("        </binding>");
      defaultLine92 = WCFConfigTemplateOps.ma.AppendLine("      </wsHttpBinding>");
      defaultLine93 = WCFConfigTemplateOps.ma.AppendLine("    </bindings>");
      defaultLine94 = WCFConfigTemplateOps.ma.AppendLine("  </system.serviceModel>");
      defaultLine95 = WCFConfigTemplateOps.ma.AppendLine("</configuration>");
      defaultConfigTemplate = WCFConfigTemplateOps.ma.ToString();
      portRangeSetting = (ConfigurationManager.AppSettings.Get("portRange") ?? "").Replace(" ", "");
      portRange = string.IsNullOrEmpty(WCFConfigTemplateOps.pw) == true ? new Tuple<int,int>(1000, 9999) : (new Func<Tuple<int,int>>(delegate () {
        int[] i3 = (new Func<int[]>(delegate () {
          string[] ss = WCFConfigTemplateOps.pw.Split("-".ToCharArray());
          Func<string,int> convFunc = (string s) => Convert.ToInt32(s);
          if (ss == null) throw new ArgumentNullException("array");
          int length = ss.Length;
          int[] n = new int[length];
          int num = 0;
          int length2 = ss.Length - 1;
          if (length2 >= num) {
            do {
              n[num] = convFunc(ss[num]);
              num = num + 1;
            } while (num != length2 + 1);
          }
          return n;
        }))();
        return new Tuple<int,int>((i3[0]), (i3[1]));
      }))();
      minPort = WCFConfigTemplateOps.pv.Item1;
      maxPort = WCFConfigTemplateOps.pv.Item2;
      configTemplate = new WCFConfigTemplateOps.r();
    }
    
  }
}
