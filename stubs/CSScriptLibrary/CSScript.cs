// Stand-in for CSScriptLibrary.CSScript (the CS-Script library, which no package registry serves),
// with only LoadCode. It compiles the given C# source in memory with the runtime's CodeDom C# compiler,
// referencing every assembly loaded in the calling AppDomain, as CS-Script does by default.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public static class CSScript
    {
        /// <summary>
        /// Compiles the C# source into an in-memory assembly and returns it.
        /// </summary>
        /// <param name="scriptText">The C# source.</param>
        /// <param name="refAssemblies">Paths of further assemblies to reference.</param>
        /// <exception cref="InvalidOperationException">The source has compile errors; the message lists them.</exception>
        public static Assembly LoadCode(string scriptText, params string[] refAssemblies)
        {
            CompilerParameters options = new CompilerParameters();
            options.GenerateInMemory = true;
            options.GenerateExecutable = false;

            // One reference per assembly name; mscorlib is referenced by the compiler itself.
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "mscorlib" };
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location)) continue;
                if (names.Add(assembly.GetName().Name)) options.ReferencedAssemblies.Add(assembly.Location);
            }
            if (names.Add("System.Core")) options.ReferencedAssemblies.Add(typeof(Enumerable).Assembly.Location);
            if (refAssemblies != null) options.ReferencedAssemblies.AddRange(refAssemblies);

            CompilerResults results;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                results = provider.CompileAssemblyFromSource(options, scriptText);
            }
            if (results.Errors.HasErrors)
            {
                StringBuilder message = new StringBuilder("The script does not compile:");
                foreach (CompilerError error in results.Errors)
                {
                    if (!error.IsWarning) message.AppendLine().Append(error.ToString());
                }
                throw new InvalidOperationException(message.ToString());
            }
            return results.CompiledAssembly;
        }
    }
}
