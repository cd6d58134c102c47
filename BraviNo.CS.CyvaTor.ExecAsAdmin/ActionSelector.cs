/*
 * Maps an action name to a new IAdminActions instance carrying the argument string, or returns
 * null when no known name matches.
 */
using BraviNo.CS.CyvaTor.ExecAsAdmin.Actions;

namespace BraviNo.CS.CyvaTor.ExecAsAdmin
{
    class ActionSelector
    {
        string _args;
        string _actionName;

        public ActionSelector(string actionName, string args) {
            _args = args;
            _actionName = actionName;
        }

        public IAdminActions GetAction() {
            // Names are read from throwaway instances built with empty arguments, and the
            // comparison is exact and case-sensitive.
            if(_actionName == new NetShActions("").Name)
            {
                return new NetShActions(_args);
            }
            else if (_actionName == new WinServiceAction("").Name)
            {
                return new WinServiceAction(_args);
            }
            return null;
        }
    }
}
