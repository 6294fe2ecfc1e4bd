/*
 * Builds and loads a helper assembly the first time the class is used, then forwards calls to it
 * through reflection. The static constructor fills a template with this class's name, a resource
 * name and a version. It compiles the result next to the running assembly when the DLL is missing
 * or older than the template, and then loads it. InitializeMethods looks up four parameterless
 * methods on the generated type and creates one instance that every wrapper object shares.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Subassembly
{
    class RStO12_Tafel_4_Zeile_2_V2019_1
    {
        /// <summary>
        /// Shared instance of the generated type. It stays null if loading or creation fails,
        /// because InitializeMethods catches every exception.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so the
        /// compile-and-load step happens at most once per application domain.
        /// </summary>
        static RStO12_Tafel_4_Zeile_2_V2019_1()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The proxy DLL sits beside the running assembly, while the template sits beside the
            // host executable, so the two directories can differ.
            string executingDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFilePath = System.IO.Path.Combine(executingDir, "a4b663e22cd14d01b5e4f213ed68d33e_Proxy.dll");

            string templateDir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFilePath = System.IO.Path.Combine(templateDir, "ProxyDllTemplate.tpl");
            // Recompile when the DLL is absent, or when both files exist and the template was
            // written later. With the DLL present and no template, the existing DLL is reused as
            // is.
            bool shouldCompile = false;
            if (!System.IO.File.Exists(dllFilePath)) 
            {
                shouldCompile = true;
            }
            else 
            {
                if (System.IO.File.Exists(templateFilePath))
                {
                    DateTime dllWriteTime = System.IO.File.GetLastWriteTime(dllFilePath);
                    DateTime templateWriteTime = System.IO.File.GetLastWriteTime(templateFilePath);
                    if (dllWriteTime < templateWriteTime)
                    {
                        shouldCompile = true;
                    }
                }
            }
            if (shouldCompile)
            {
                string finalCodes = System.IO.File.ReadAllText(templateFilePath);
                finalCodes = finalCodes.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_4_Zeile_2_V2019_1");
                finalCodes = finalCodes.Replace("%XamlFileName_Proxy%", "a4b663e22cd14d01b5e4f213ed68d33e");
                finalCodes = finalCodes.Replace("%Version_Proxy%", "13.0.613.0");
                string[] assemblies = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                // An existing, out-of-date DLL is removed first so the compiler writes a fresh
                // file.
                if (System.IO.File.Exists(dllFilePath))
                    System.IO.File.Delete(dllFilePath);
                CompileCodes(finalCodes, assemblies, dllFilePath);
            }
            InitializeMethods(dllFilePath);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw if the type name is absent. That exception
                // lands in the catch below, leaving all fields null.
                Type subassemblyType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_4_Zeile_2_V2019_1", true);
                _DrawMethod = subassemblyType.GetMethod("Draw");
                _GetLogicalNamesMethod = subassemblyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = subassemblyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = subassemblyType.GetMethod("GetOutputParameters");

                _subassemblyProxy = Activator.CreateInstance(subassemblyType);
            }
            catch(Exception)
            { }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information. The output is written to
            // outputDLLPath as a library, not an executable.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
                if (cr.Errors.HasErrors)
                {
                    // Compiler errors become an exception. Thrown from inside the static
                    // constructor, it surfaces as a TypeInitializationException when the class is
                    // used.
                    throw new ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
                }
            }
        }
        
        /// <summary>
        /// Invokes the proxy's Draw with an empty argument array and discards any return value, as
        /// the three methods below do for their own targets.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, new object[] {});
        }
        
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, new object[] {});
        }
        
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, new object[] {});
        }
        
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, new object[] {});
        }
    }
}
