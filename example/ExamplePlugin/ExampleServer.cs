using System;
using Garmetec.LNS.Plugin;

namespace Garmetec.LNS.Example
{
    /// <summary>
    /// The plug-in program: registers itself, or serves its plug-in over COM.
    /// </summary>
    public class ExampleServer : PluginServerBase
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new ExampleServer().StartPluginServer(args, new Type[] { typeof(ExamplePlugin) });
        }
    }
}
