/*
 * Checks XML text against a schema chosen by the current .NET runtime. A runtime version starting
 * with "v4." selects Host.DotNetConfig, and any other version selects Host.DotNetConfig35. Both
 * texts become UTF-8 streams and are passed to SchemaCop.validate inside a ThreadExecute, whose
 * Result is returned. Errors and warnings reach the handler and collect in the shared _errors
 * buffer, which decides the outcome.
 */
using System.Text;
using BraviNo.FS.CyvaTor.Common;
using System;                      
using BraviNo.CS.CyvaTor.Common;
using System.IO;
using System.Xml.Schema;

namespace BraviNo.CS.CyvaTor.Display
{
    public class DotNetConfigXsdValidator : IXmlValidator
    {        
        /// <summary>
        /// Set by the completion callback passed to SchemaCop.validate. Nothing here sets it back,
        /// so it stays true after the first call that completes.
        /// </summary>
        public bool IsCompleted { get; private set; }

        public Pair<bool, string> Validate(string xml)
        {
            _errors.Clear();
            MemoryStream xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(xml));

            ValidationEventHandler handler = (_, args) =>
            {
                // Warnings count as well, so a single warning makes the whole check return false.
                if (args.Severity == XmlSeverityType.Error || args.Severity == XmlSeverityType.Warning)
                {
                    _errors.AppendLine(String.Format("{0}:{1}", args.Severity.ToString().ToUpperInvariant(), args.Message));
                }
            };            

            string xsd = Utils.curDotNetRuntime.StartsWith("v4.") ? Host.DotNetConfig : Host.DotNetConfig35;
            MemoryStream netXsdStream = new MemoryStream(Encoding.UTF8.GetBytes(xsd));

            var validation = new ThreadExecute<bool>(() =>
            {
                SchemaCop.validate(netXsdStream, xmlStream, handler, handler, () =>
                {
                    this.IsCompleted = true;
                });                                

                // Success means nothing was recorded. For example, one warning makes the length 1
                // or more, so the result is false.
                return _errors.Length <= 0;
            });

            return new Pair<bool, string>(validation.Result, _errors.ToString());
        }

        /// <summary>
        /// Cleared at the start of each call, so a result holds only its own call's messages.
        /// </summary>
        private StringBuilder _errors = new StringBuilder();
        
    }

}
