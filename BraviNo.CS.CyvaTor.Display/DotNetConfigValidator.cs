/*
 * Combines several XML validators into one. Validate runs each one in turn on the same text and
 * adds the message of every failing validator as a separate line. It reports success only when
 * none of them failed.
 */
using System.Text;
using System.Collections.Generic;
using BraviNo.CS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    public class DotNetConfigValidator : IXmlValidator
    {
        public IEnumerable<IXmlValidator> Validators { get; private set; } 
        
        public DotNetConfigValidator(IEnumerable<IXmlValidator> validators)
        {
            Validators = validators;
        }

        public Pair<bool, string> Validate(string xml)
        {                                              
            StringBuilder msgs = new StringBuilder();
            bool failedValidation = false;

            // Every validator runs even after an earlier one fails, so the message gathers all
            // failures. An empty Validators sequence gives true with an empty message.
            foreach (var validator in Validators)
            {
                var result = validator.Validate(xml);

                if (!result.First)
                {
                    msgs.AppendLine(result.Second);
                    // The result negates this flag, so one failure makes the whole check fail.
                    failedValidation = true;
                }
            }

            return new Pair<bool, string>(!failedValidation, msgs.ToString());
        }
    }
}
