/*
 * Stand-in for System.Runtime.InteropServices.RegistrationServices, which Mono leaves
 * unimplemented: it writes the COM registration of an assembly's classes to the registry and calls
 * their registration functions. The framework compiles it on non-Windows builds only, where the
 * compiler prefers it to Mono's type of the same name; regasm's stand-in compiles it too. Mono
 * gives a class without a Guid attribute an empty GUID, so such a class is left unregistered.
 */
using System.Reflection;
using Microsoft.Win32;

namespace System.Runtime.InteropServices
{
    internal class RegistrationServices
    {
        public bool RegisterAssembly(Assembly assembly, AssemblyRegistrationFlags flags)
        {
            bool any = false;

            foreach (Type type in RegistrableTypes(assembly))
            {
                string sClsId = type.GUID.ToString("B");
                string sProgId = Marshal.GenerateProgIdForType(type);

                using (RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey("CLSID\\" + sClsId))
                {
                    clsidKey.SetValue(null, type.FullName);

                    using (RegistryKey inprocKey = clsidKey.CreateSubKey("InprocServer32"))
                    {
                        inprocKey.SetValue(null, "mscoree.dll");
                        inprocKey.SetValue("Class", type.FullName);
                        inprocKey.SetValue("Assembly", assembly.FullName);
                        inprocKey.SetValue("CodeBase", assembly.CodeBase);
                    }

                    using (RegistryKey progIdKey = clsidKey.CreateSubKey("ProgId"))
                    {
                        progIdKey.SetValue(null, sProgId);
                    }
                }

                using (RegistryKey progIdKey = Registry.ClassesRoot.CreateSubKey(sProgId))
                {
                    progIdKey.SetValue(null, type.FullName);

                    using (RegistryKey clsidKey = progIdKey.CreateSubKey("CLSID"))
                    {
                        clsidKey.SetValue(null, sClsId);
                    }
                }

                CallRegistrationFunction(type, typeof(ComRegisterFunctionAttribute));
                any = true;
            }

            return any;
        }

        public bool UnregisterAssembly(Assembly assembly)
        {
            bool any = false;

            foreach (Type type in RegistrableTypes(assembly))
            {
                CallRegistrationFunction(type, typeof(ComUnregisterFunctionAttribute));

                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + type.GUID.ToString("B"), false);
                Registry.ClassesRoot.DeleteSubKeyTree(Marshal.GenerateProgIdForType(type), false);
                any = true;
            }

            return any;
        }

        // Public, non-abstract, COM-visible classes with a public default constructor and a GUID.
        private static Type[] RegistrableTypes(Assembly assembly)
        {
            return Array.FindAll(assembly.GetTypes(), delegate(Type type)
            {
                return type.IsClass && type.IsVisible && !type.IsAbstract &&
                       type.GetConstructor(Type.EmptyTypes) != null && IsComVisible(type) &&
                       type.GUID != Guid.Empty;
            });
        }

        private static bool IsComVisible(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(ComVisibleAttribute), false);
            if (attributes.Length == 0)
            {
                attributes = type.Assembly.GetCustomAttributes(typeof(ComVisibleAttribute), false);
            }
            return attributes.Length == 0 || ((ComVisibleAttribute)attributes[0]).Value;
        }

        // Calls the function of the class, or of its nearest base class that declares one.
        private static void CallRegistrationFunction(Type type, Type attribute)
        {
            for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
            {
                foreach (MethodInfo method in declaring.GetMethods(BindingFlags.Static | BindingFlags.Public |
                                                                   BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(attribute, false))
                    {
                        method.Invoke(null, new object[] { type });
                        return;
                    }
                }
            }
        }
    }
}
