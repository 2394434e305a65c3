using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Linq;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using CSScriptLibrary;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// This class provides the invoking functionality of LINQ. It will generate the code when invoking, and then compile to build a library in memory and execute it.
    /// </summary>
    [Obfuscation]
    internal class LinqInvoker
    {
        private static object locker = new object();
        private Dictionary<string, object> tableNameMapping;
        private string linqExpression;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinqInvoker"/> class.
        /// </summary>
        public LinqInvoker() : this(string.Empty, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinqInvoker"/> class.
        /// </summary>
        /// <param name="linqExpression">A string that represents the LINQ expression</param>
        /// <param name="tableNameMapping">A dictionary that has table name as key, and object as value</param>
        public LinqInvoker(string linqExpression, IDictionary<string, object> tableNameMapping)
        {
            this.linqExpression = linqExpression;
            // The mapping is copied, so later changes to the passed dictionary are not seen. A
            // null mapping gives an empty one, and a duplicate key throws ArgumentException.
            this.tableNameMapping = new Dictionary<string, object>();
            if (tableNameMapping != null)
            {
                foreach (var item in tableNameMapping)
                {
                    TableNameMapping.Add(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Gets the table name mapping
        /// </summary>
        public Dictionary<string, object> TableNameMapping
        {
            get { return tableNameMapping; }
        }

        /// <summary>
        /// Gets or sets the LINQ expression
        /// </summary>
        /// <example>
        /// LinqInvoker linqInvoker = new LinqInvoker();
        /// linqInvoker.LinqExpression = "((from cp in capitals where cp.State == WA select cp) union (from cp in capitals where cp.State == MI select cp)) union (from cp in capitals where cp.State == VA select cp)";
        /// </example>
        public string LinqExpression
        {
            get { return linqExpression; }
            set { linqExpression = value; }
        }

        /// <summary>
        /// Invokes the specified statement
        /// </summary>
        /// <typeparam name="T">Specify type that the table contains or joined as</typeparam>
        /// <returns>An IEnumerable of the specified type</returns>
        public IEnumerable<T> Invoke<T>()
        {
            return Invoke<T>(linqExpression, TableNameMapping);
        }

        /// <summary>
        /// Invokes the specified statement
        /// </summary>
        /// <typeparam name="T">Specify type that the table contains or joined as</typeparam>
        /// <param name="statement">The LINQ expression</param>
        /// <param name="parameters">A dictionary that has table name as key, and object as value</param>
        /// <returns>An IEnumerable of the specified type</returns>
        public static IEnumerable<T> Invoke<T>(string statement, Dictionary<string, object> parameters)
        {
            // The template holds two placeholders: #VAR# for the variable declarations and #LINQ#
            // for the statement. The statement is followed by a semicolon and must itself declare
            // result, since the template returns result.Cast<object>().
            string iScriptTemplate = LoadString("ScriptTemplate");

            // Declarations are inserted before the statement, so any "#VAR#" text inside the
            // statement is left as written.
            iScriptTemplate = ReplaceVar(parameters, iScriptTemplate);
            iScriptTemplate = ReplaceLinq(statement, iScriptTemplate);

            Assembly aAssembly = null;
            // Compilation is serialized across all instances through the static lock, while the
            // compiled code runs outside it. Each call compiles a new assembly.
            lock (locker)
            {
                aAssembly = CSScript.LoadCode(iScriptTemplate);
            }
            using (AsmHelper aAsm = new AsmHelper(aAssembly))
            {
                // Filled in the same order in which ReplaceVar walked parameters, so each
                // ElementAt index written into the generated code points at the matching value.
                Dictionary<string, object> aDictionary = new Dictionary<string, object>();
                foreach (var item in parameters)
                {
                    aDictionary.Add(item.Key, item.Value);
                }

                object returnValue = aAsm.Invoke("ScriptTemplate.Execute", aDictionary);
                IEnumerable<object> enumerable = returnValue as IEnumerable<object>;
                // Cast is deferred, so an element that is not a T throws only when the caller
                // enumerates the result.
                return enumerable.Cast<T>();
            }
        }

        /// <summary>
        /// Invokes the specified statement
        /// </summary>
        /// <typeparam name="T">Specify type that the table contains or joined as</typeparam>
        /// <param name="statement">The LINQ expression</param>
        /// <param name="parameters">A series of key value pairs where the key is a string that represents the table name, and the value is an object</param>
        /// <returns>An IEnumerable of the specified type</returns>
        public static IEnumerable<T> Invoke<T>(string statement, params KeyValuePair<string, object>[] parameters)
        {
            Dictionary<string, object> aDictionary = new Dictionary<string, object>();
            foreach (var item in parameters)
            {
                // A duplicate key throws ArgumentException here, as it does in the constructor.
                aDictionary.Add(item.Key, item.Value);
            }

            return Invoke<T>(statement, aDictionary);
        }

        private static string ReplaceLinq(string statement, string scriptTemplate)
        {
            return scriptTemplate.Replace("#LINQ#", statement);
        }

        private static string ReplaceVar(Dictionary<string, object> parameters, string scriptTemplate)
        {
            StringBuilder aStringBuilder = new StringBuilder();

            int aIndex = 0;
            foreach (var item in parameters)
            {
                // Each key becomes a C# variable name, so it must be a valid identifier other than
                // parameters or result. Each value must be non-null and of a reference type,
                // because its runtime type names the as cast. For example, key "capitals" at index
                // 0 holding a Collection<Feature> gives "var capitals =
                // parameters.ElementAt(0).Value as
                // System.Collections.ObjectModel.Collection<DalreNia.CalteTo.Core.Feature>;".
                aStringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "var {0} = parameters.ElementAt({1}).Value as {2};", item.Key, aIndex, GetTypeName(item.Value.GetType())));
                aIndex++;
            }

            scriptTemplate = scriptTemplate.Replace("#VAR#", aStringBuilder.ToString());

            return scriptTemplate;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "No security involved.")]
        private static string GetTypeName(Type type)
        {
            // The C# code generator renders a type as compilable source, such as
            // Collection<Feature> in full generic form rather than the reflection form
            // Collection`1[...].
            CodeDomProvider aCodeDomProvider = CodeDomProvider.CreateProvider("C#");
            CodeTypeReferenceExpression aCodeTypeReferenceExpression = new CodeTypeReferenceExpression(type);

            using (StringWriter aStringWriter = new StringWriter())
            {
                aCodeDomProvider.GenerateCodeFromExpression(aCodeTypeReferenceExpression, aStringWriter, new CodeGeneratorOptions());
                return aStringWriter.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// Loads the script template into which the variables and the LINQ expression are inserted.
        /// </summary>
        /// <param name="name">The name of the template</param>
        /// <returns>
        /// The source code of the script template.
        /// </returns>
        public static string LoadString(string name)
        {
            // Returns the same template whatever name is passed.
            return "using System;\r\n                    using System.Collections.Generic;\r\n                    using System.Collections.ObjectModel;\r\n                    using System.Linq;\r\n                    using DalreNia.CalteTo.Core;\r\n\r\n                    public class ScriptTemplate\r\n                    {\r\n                        public static IEnumerable<object> Execute(Dictionary<string, object> parameters)\r\n                        {\r\n\t\t                   #VAR#\r\n\t\t                   #LINQ#;\r\n                           return result.Cast<object>();\r\n                        }\r\n                    }";
        }
    }
}
