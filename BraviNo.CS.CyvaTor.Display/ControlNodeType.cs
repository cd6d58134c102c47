namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// Indicates the context of the ControlNodeFactory object
    /// for informational lookup.
    /// </summary>
    public enum ControlNodeType {
        /// <summary>
        /// Members take values 0 to 5 in declaration order, so inserting one shifts the values of
        /// those after it.
        /// </summary>
        Server,
        Group,
        Service,
        Endpoints,
        Endpoint,
        ConfigFile,
    }
}
