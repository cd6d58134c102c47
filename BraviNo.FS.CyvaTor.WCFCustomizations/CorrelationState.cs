/*
 * Holds an id and a method name, set once in the constructor and readable only within this
 * assembly.
 */
using Microsoft.FSharp.Core;
using System;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class CorrelationState {
    public CorrelationState(string id, string methodName) {
      this.id = id;
      this.methodName = methodName;
    }
    
    internal string methodName;
    
    internal string id;
  }
}
