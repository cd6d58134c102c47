/*
 * Holds an action name and argument string, printed joined by one space.
 */
namespace BraviNo.CS.CyvaTor.ExecAsAdmin
{
    class ActionArgs
    {
        public string Name;

        public string CmdLineArgs;

        public override string ToString()
        {
            return Name + " " + CmdLineArgs;
        }
    }
}
