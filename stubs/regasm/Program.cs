/*
 * Stand-in for the regasm tool, which this machine lacks: `mono regasm.exe <assembly> [/u]`
 * registers the assembly's COM classes (or, with /u, unregisters them) through the
 * RegistrationServices stand-in, which calls their registration functions.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Regasm
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: regasm <assembly> [/u]");
                return 1;
            }

            bool unregister = args.Length > 1 && (args[1] == "/u" || args[1] == "-u");
            Assembly assembly = Assembly.LoadFrom(args[0]);
            RegistrationServices rs = new RegistrationServices();

            if (unregister)
            {
                Console.WriteLine(rs.UnregisterAssembly(assembly)
                    ? "Types un-registered successfully: " + assembly.FullName
                    : "No types to un-register in " + assembly.FullName);
            }
            else
            {
                Console.WriteLine(rs.RegisterAssembly(assembly, AssemblyRegistrationFlags.None)
                    ? "Types registered successfully: " + assembly.FullName
                    : "No types to register in " + assembly.FullName);
            }
            return 0;
        }
    }
}
