/*
 * Exposes integer addition as an HTTP GET operation that takes its arguments from the query
 * string.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Sample
{
    [ServiceContract]
    public interface IRestCalc
    {
        [OperationContract, WebGet(UriTemplate = "add?a={a}&b={b}")]
        int Add(int a, int b);
    }

    public class RestCalc : IRestCalc
    {
        /// <summary>
        /// Overflow wraps silently unless the project compiles with checked arithmetic.
        /// </summary>
        public int Add(int a, int b) { return a + b; }
    }
}
