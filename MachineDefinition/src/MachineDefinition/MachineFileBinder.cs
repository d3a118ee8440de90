using GraphicIO;
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Xaml;
using System.Xml;

namespace MachineDefinition
{
    /// <summary>
    /// Reads a machine's files from the save folder so that they create only the types the editors
    /// save there: the binary formatter's binder for the .logic file, and loadEdit for the .edit file.
    /// </summary>
    public class MachineFileBinder : SerializationBinder
    {
        /// <summary>
        /// Assemblies whose types a .logic holds: MachineLogicWrapper, the signal logic and its shapes and colours.
        /// </summary>
        private static readonly string[] assemblies = { "MachineDefinition", "GraphicIO", "SignalLogic" };

        /// <summary>
        /// Framework types the saved graph uses, also as generic arguments (Variable&lt;int&gt;).
        /// </summary>
        private static readonly Type[] frameworkTypes = { typeof(string), typeof(int), typeof(double), typeof(byte), typeof(Guid), typeof(Point) };

        /// <summary>
        /// Any other type, or a generic argument of another type, throws SerializationException.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Type.GetType(typeName + ", " + assemblyName, loadAssembly, findType, true);
        }

        private static Assembly loadAssembly(AssemblyName name)
        {
            if (Array.IndexOf(assemblies, name.Name) < 0 && !Array.Exists(frameworkTypes, t => t.Assembly.GetName().Name == name.Name))
                throw new SerializationException("A machine file can't hold types of " + name.Name + ".");
            return Assembly.Load(name);
        }

        private static Type findType(Assembly assembly, string name, bool ignoreCase)
        {
            Type type = assembly == null ? null : assembly.GetType(name, false, ignoreCase);
            if (type == null || (Array.IndexOf(assemblies, assembly.GetName().Name) < 0 && Array.IndexOf(frameworkTypes, type) < 0))
                throw new SerializationException("A machine file can't hold the type " + name + ".");
            return type;
        }

        /// <summary>
        /// Loads a machine's .edit file, written by XamlServices.Save, with the types of GraphicIO
        /// and WindowsBase (Point) only.
        /// </summary>
        public static IOGrafic loadEdit(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                return (IOGrafic)XamlServices.Load(new XamlXmlReader(reader, new XamlSchemaContext(new[] { typeof(IOGrafic).Assembly, typeof(Point).Assembly })));
            }
        }
    }
}
