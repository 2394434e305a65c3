// Stand-in for CSScriptLibrary.AsmHelper (the CS-Script library, which no package registry serves),
// with only what 001's LinqInvoker calls: wrap a loaded assembly and call a static method of it by
// "TypeName.MethodName".
using System;
using System.Linq;
using System.Reflection;

namespace CSScriptLibrary
{
    public class AsmHelper : IDisposable
    {
        private Assembly assembly;

        public AsmHelper(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// Calls the public static method named "TypeName.MethodName" (the type by its full name)
        /// that takes the given arguments, and returns what it returns.
        /// </summary>
        /// <exception cref="MissingMethodException">No such type or method.</exception>
        public object Invoke(string methodName, params object[] list)
        {
            int dot = methodName.LastIndexOf('.');
            string typeName = methodName.Substring(0, dot);
            string name = methodName.Substring(dot + 1);

            Type type = assembly.GetType(typeName);
            MethodInfo method = type == null ? null : type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name && Fits(m.GetParameters(), list));
            if (method == null) throw new MissingMethodException(typeName, name);

            return method.Invoke(null, list);
        }

        private static bool Fits(ParameterInfo[] parameters, object[] arguments)
        {
            if (parameters.Length != arguments.Length) return false;
            for (int i = 0; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType;
                if (arguments[i] == null ? parameterType.IsValueType : !parameterType.IsInstanceOfType(arguments[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// The assembly lives in the caller's AppDomain, so there is nothing to unload.
        /// </summary>
        public void Dispose()
        {
            assembly = null;
        }
    }
}
