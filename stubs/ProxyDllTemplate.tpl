// Stands in for the ProxyDllTemplate.tpl that Civil 3D's Subassembly Composer runtime installs beside the Civil 3D executable; the runtime itself (which runs the subassembly's XAML inside Civil 3D) is not rebuilt.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Report("Draw");
        }

        public void GetLogicalNames()
        {
            Report("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            Report("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            Report("GetOutputParameters");
        }

        private static void Report(string method)
        {
            System.Console.WriteLine(method + " %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
