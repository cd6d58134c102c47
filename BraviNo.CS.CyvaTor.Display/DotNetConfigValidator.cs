using System.Text;
using System.Collections.Generic;
using BraviNo.CS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// Runs every validator against the same XML and does not stop at the first failure.
    /// </summary>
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
            bool passedValidation = false;

            foreach (var validator in Validators)
            {
                var result = validator.Validate(xml);

                if (!result.First)
                {
                    msgs.AppendLine(result.Second);
                    // Despite its name, this flag is set when a validator fails; the result
                    // negates it, so one failure makes the whole check fail.
                    passedValidation = true;
                }
            }

            return new Pair<bool, string>(!passedValidation, msgs.ToString());
        }
    }
}
