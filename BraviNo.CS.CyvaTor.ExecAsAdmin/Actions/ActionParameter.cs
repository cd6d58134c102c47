/*
 * Packs an action name and its argument into one command string, and parses such a string back
 * into the pair.
 */
using System;

namespace BraviNo.CS.CyvaTor.ExecAsAdmin.Actions
{
    public class ActionParameter
    {
        public string ActionName { get; private set; }
        public string ActionArgument { get; private set; }

        public ActionParameter(string name, string args) {
            ActionName = name;
            ActionArgument = args;
        }

        public string FormattedCommand {
            get {
                return string.Format("ActionName={0} Argument={1}", ActionName, ActionArgument);
            }
        }

        public static ActionParameter ParseFormattedCommand(string cmd)
        {
            // Example: "ActionName=X Argument=a b" becomes "X Argument=a b"; the name runs to the
            // first space ("X"), and the argument follows the first '=' ("a b").
            cmd = cmd.Substring("ActionName=".Length);
            string actionName = cmd.Substring(0, cmd.IndexOf(" ", 1));
            string actionArg = cmd.Substring(cmd.IndexOf("=") + 1);
            return new ActionParameter(actionName, actionArg);
        }
    }
}
