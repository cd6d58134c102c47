using System;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.FSharp.Collections;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>Failed start-up checks: the (name, message) pairs, one "name: message" line each.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(FSharpList<Tuple<string, string>> errors)
            : base(string.Join(Environment.NewLine, errors.Select(e => e.Item1 + ": " + e.Item2)))
        {
        }

        protected ValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
