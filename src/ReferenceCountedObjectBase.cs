namespace Garmetec.LNS.Plugin
{
    /// <summary>
    /// Implements COM reference counting methods such that when the .NET runtime implements
    /// garbage collection and properly releases COM objects, the LNS plugin framework can
    /// still determine when it is eligbible to shut down. This class increments a static
    /// count of all constructed objects by invoking <see cref="Garmetec.LNS.Plugin.PluginServerBase.InterlockedIncrementObjectsCount()"/>
    /// in the class constructor. In the class destructor, it decrements this counter and then
    /// invokes <see cref="Garmetec.LNS.Plugin.PluginServerBase.AttemptToTerminateServer()"/>.
    /// <para>
    /// <seealso cref="Garmetec.LNS.Interop.ILcaObject"/>
    /// </para>
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ReferenceCountedObjectBase
    {
        #region Construction

        /// <summary>
        /// Constructor for <see cref="Garmetec.LNS.Plugin.ReferenceCountedObjectBase"/>.
        /// </summary>
        public ReferenceCountedObjectBase()
        {
            // Increment Reference Count
            PluginServerBase.InterlockedIncrementObjectsCount();
        }

        /// <summary>
        /// Destructor for <see cref="Garmetec.LNS.Plugin.ReferenceCountedObjectBase"/>.
        /// </summary>
        ~ReferenceCountedObjectBase()
        {
            // Decrement Reference Count
            PluginServerBase.InterlockedDecrementObjectsCount();

            // If this is the process's last reference,
            //   run any server shutdown code
            PluginServerBase.AttemptToTerminateServer();
        }
        #endregion
    }
}
