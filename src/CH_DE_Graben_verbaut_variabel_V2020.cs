/*
 * Builds, loads and forwards calls to a proxy library. The static constructor finds the library
 * beside this assembly and, when needed, compiles it from a template in the running executable's
 * folder after filling in the placeholders. It then loads the library by reflection and caches one
 * proxy instance and four method handles in static fields. Each public method forwards, without
 * arguments, to that single shared proxy, so every wrapper instance drives the same object.
 */
using System.Reflection;
using System;
using System.IO;

namespace Subassembly
{
    internal class CH_DE_Graben_verbaut_variabel_V2020
    {
        /// <summary>
        /// Set once in the static constructor and shared by every instance of this class.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        static CH_DE_Graben_verbaut_variabel_V2020()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            var uiDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var dllFile = Path.Combine(uiDir, "ca9c63c34fee488dad6f9ef4f648986a_Proxy.dll");
            // The template comes from the executable's folder, and the library from this
            // assembly's folder, so the two paths can lie in different directories.
            var templateDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            var templateFile = Path.Combine(templateDir, "ProxyDllTemplate.tpl");
            var needsCompile = false;
            // Builds the library when it is missing or older than the template. If the library
            // exists but the template does not, the existing library is loaded as it is.
            if (!File.Exists(dllFile))
                needsCompile = true;
            else if (File.Exists(templateFile))
            {
                var dllWriteTime = File.GetLastWriteTime(dllFile);
                var templateWriteTime = File.GetLastWriteTime(templateFile);
                // A library last written earlier than the template is rebuilt. Equal timestamps
                // keep the existing library.
                if (dllWriteTime < templateWriteTime)
                    needsCompile = true;
            }

            if (needsCompile)
            {
                // If neither the library nor the template exists, this read throws, and the type
                // cannot be initialized.
                var sourceCodes = File.ReadAllText(templateFile);
                sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Graben_verbaut_variabel_V2020");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "ca9c63c34fee488dad6f9ef4f648986a");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

                var windowsFormsAssembly = "System.Windows.Forms.dll";
                var microsoftCSharpAssembly = "Microsoft.CSharp.dll";
                var systemAssembly = "System.dll";
                var references = new string[] { windowsFormsAssembly, microsoftCSharpAssembly, systemAssembly };

                // The old library is deleted before the new one is written to the same path.
                if (File.Exists(dllFile))
                    File.Delete(dllFile);

                CompileCodes(sourceCodes, references, dllFile);
            }

            // Runs whether or not a compile took place.
            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any load, lookup or construction error is passed on, so callers see its real cause.
            try
            {
                var assembly = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw instead of returning null.
                var type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Graben_verbaut_variabel_V2020", true);
                // GetMethod returns null when no public method has this name, and the matching
                // forwarding call then fails. It throws if the name is overloaded.
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information, and the output goes to outputDLLPath.
            var compilerParams = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParams.GenerateExecutable = false;
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var results = provider.CompileAssemblyFromSource(compilerParams, sourceCodes);
                // Only errors stop the build. Warnings alone let it succeed.
                if (results.Errors.HasErrors)
                    throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
            }
        }

        public void Draw()
        {
            // Passing null arguments requires a parameterless target. Its return value is
            // discarded, and exceptions it raises arrive wrapped in TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
