/*
 * Endpoint behaviour that also acts as a WSDL export extension. When an endpoint is exported, it
 * passes every generated XML schema to a pruner that removes schema imports. All
 * endpoint-behaviour hooks and ExportContract are empty, so its only effect falls on metadata
 * export.
 */
using Microsoft.FSharp.Core;
using System;
using System.Xml.Schema;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class WsdlFlatr : IEndpointBehavior, IWsdlExportExtension {
    public WsdlFlatr()
       {
    }
    
    /// <summary>
    /// Starts pruning at index 0; returns the count the pruner reports.
    /// </summary>
    public int RemoveXsdImports(XmlSchema schema) {
      // Index 0 means the whole schema is pruned from its first item.
      return MexSupport.XmlSchemaImportPruner.RemoveSchemaImports(schema, 0);
    }

    void IWsdlExportExtension.ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context) {
      // Runs per exported endpoint over all schemas generated so far, so a schema can reach the
      // pruner more than once; the count returned is ignored.
      foreach (XmlSchema schema in exporter.GeneratedXmlSchemas.Schemas()) {
        this.RemoveXsdImports(schema);
      }
    }

    void IWsdlExportExtension.ExportContract(WsdlExporter exporter, WsdlContractConversionContext context) {
    }

    void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {
    }

    void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
    }

    void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) {
    }

    void IEndpointBehavior.Validate(ServiceEndpoint endpoint) {
    }
  }
}
