/*
 * Provides a plain addition operation and one that always throws, so callers can test both normal
 * replies and faults.
 */
using System;
using System.ServiceModel;

namespace Sample
{
    [ServiceContract]
    public interface ICalc
    {
        [OperationContract]
        int Add(int a, int b);

        [OperationContract]
        string Fail(string message);
    }

    public class Calc : ICalc
    {
        public int Add(int a, int b) { return a + b; }

        /// <summary>
        /// Callers receive this exception as a service fault.
        /// </summary>
        public string Fail(string message) { throw new InvalidOperationException(message); }
    }
}
