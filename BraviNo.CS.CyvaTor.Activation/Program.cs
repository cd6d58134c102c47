using System;
using System.Collections.Generic;

namespace BraviNo.CS.CyvaTor.Activation
{
    static class Program
    {
        /// <summary>Installs the change sets given as source/target pairs; exit code 1 when an error was raised.</summary>
        static int Main(string[] args)
        {
            var set = new List<ChangeSet>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                set.Add(new ChangeSet(args[i], args[i + 1], "Change " + (i / 2 + 1)));
            }
            int errors = 0;
            var tool = new Tool();
            tool._RaiseAction += (c, desc) => Console.WriteLine(desc);
            tool._RaiseError += (c, err) => { errors++; Console.WriteLine("Error: " + err); };
            tool._RaiseCompleted += c => Console.WriteLine("Completed: " + c);
            tool.Run(set);
            return errors == 0 ? 0 : 1;
        }
    }
}
