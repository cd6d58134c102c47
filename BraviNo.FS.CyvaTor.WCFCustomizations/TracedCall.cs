using Microsoft.FSharp.Core;
using System;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class TracedCall {
    /// <summary>
    /// svcTime is held as a double; its unit is not fixed by this class.
    /// </summary>
    public TracedCall(double svcTime, string request, string response, bool isFault) {
      this.svcTime = svcTime;
      this.request = request;
      this.response = response;
      this.isFault = isFault;
    }
    
    internal double svcTime;
    
    internal string response;
    
    internal string request;
    
    internal bool isFault;
  }
}
