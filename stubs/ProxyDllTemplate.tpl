// Stand-in for the host CAD program's ProxyDllTemplate.tpl, which can't be had here: the class
// fills in the placeholders and compiles this. Each call writes its name and the filled-in values.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private const string Values = "%SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%";

        public void Draw() { Console.WriteLine("Draw " + Values); }

        public void GetLogicalNames() { Console.WriteLine("GetLogicalNames " + Values); }

        public void GetInputParameters() { Console.WriteLine("GetInputParameters " + Values); }

        public void GetOutputParameters() { Console.WriteLine("GetOutputParameters " + Values); }
    }
}
