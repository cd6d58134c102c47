/*
 * Operation behaviour that replaces the dispatcher's invoker with one built by a function given at
 * construction; only the dispatch side does anything, and the binding, client and validation hooks
 * are empty.
 */
using Microsoft.FSharp.Core;
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class TracingOperationBehavior : IOperationBehavior {
    public TracingOperationBehavior(FSharpFunc<IOperationInvoker, IOperationInvoker> f_createInvoker) {
      this.f_createInvoker = f_createInvoker;
    }
    
    internal FSharpFunc<IOperationInvoker, IOperationInvoker> f_createInvoker;

    void IOperationBehavior.ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation d) {
      // Passes the current invoker to the function and installs what it returns, so the result can
      // wrap the original invoker and call it in turn.
      d.Invoker = this.f_createInvoker.Invoke(d.Invoker);
    }

    void IOperationBehavior.AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) {
    }

    void IOperationBehavior.ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) {
    }

    void IOperationBehavior.Validate(OperationDescription operationDescription) {
    }
  }
}
