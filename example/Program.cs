// Does Civil 3D's part for the example: loads a subassembly DLL, creates the named class and calls it as Civil 3D would.
using System;
using System.Reflection;

namespace Host
{
    class Program
    {
        static void Main(string[] args)
        {
            // GetType with true throws when the class is missing, so a wrong name ends the run
            // with an exception.
            Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
            object subassembly = Activator.CreateInstance(type);
            foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                type.GetMethod(method).Invoke(subassembly, new object[] {});
            }
        }
    }
}
