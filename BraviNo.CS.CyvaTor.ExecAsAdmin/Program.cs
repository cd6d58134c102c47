/*
 * Console entry point that rebuilds the command line from its arguments, parses it into an action
 * name and argument, and runs the matching action. Whatever happens, the finally block then either
 * waits for Enter or, when the auto-close setting is "true", counts down three seconds.
 */
using System;
using System.Linq;
using System.Threading;
using System.Configuration;
using BraviNo.CS.CyvaTor.ExecAsAdmin.Actions;

namespace BraviNo.CS.CyvaTor.ExecAsAdmin
{
    class Program
    {
        static void Main(string[] args)
        {
            Stubs.StandIns.Use();
            try
            {
                var arg = Parse(args);
                Console.WriteLine("Name={0}, Arg={1}", arg.ActionName, arg.ActionArgument);

                ActionSelector selector = new ActionSelector(arg.ActionName, arg.ActionArgument);
                var action = selector.GetAction();
                // Null means the parsed name matched no known action.
                if (action == null) {
                    Console.WriteLine("No action to execute");
                    return;
                }
                action.Execute();
            }
            finally
            {
                // Any value other than "true", including a missing setting, keeps the window open
                // until Enter.
                if (ConfigurationManager.AppSettings["auto-close"] != "true")
                {
                    Console.WriteLine("Press enter to close..");
                    Console.ReadLine();
                }
                else
                {
                    Console.Write("\n[autoclose = true] This window will automatically close in ");

                    for (int i = 3; i > 0; i--)
                    {
                        Thread.Sleep(1000);
                        Console.Write(i + " ");
                    }
                }
            }
        }

        /// <summary>
        /// Arguments are joined with spaces: ["ActionName=WinServiceAction", "Argument=stop",
        /// "MySvc"] gives name "WinServiceAction" and argument "stop MySvc". An argument containing
        /// a space is wrapped in quotes first.
        /// </summary>
        static ActionParameter Parse(string[] args) {
            string cmdLine = "";
            foreach (var arg in args)
            {
                if (arg.Contains(" "))
                {
                    cmdLine += string.Format("\"{0}\"", arg) + " ";
                }
                else
                {
                    cmdLine += arg + " ";
                }
            }
            return ActionParameter.ParseFormattedCommand(cmdLine.TrimEnd());
        }
    }
}
