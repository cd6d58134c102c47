using BraviNo.CS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// Interface to handle xml validation in the editors.
    /// </summary>
    public interface IXmlValidator
    {
        /// <summary>
        /// Handle the validation method
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>
        /// returns: a true/false indication of success
        /// returns: a validation message
        /// </returns>
        Pair<bool, string> Validate(string xml);
    }
}
