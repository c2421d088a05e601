using System;
using System.Reflection;

namespace Host
{
    /// <summary>
    /// Does the host CAD program's part: loads the subassembly library and creates the class named on
    /// the command line, then calls it as the host does.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
            var subassembly = Activator.CreateInstance(type);
            foreach (var name in new[] { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" })
                type.GetMethod(name).Invoke(subassembly, null);
        }
    }
}
