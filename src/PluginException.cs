/*
 * Builds COM exceptions whose HRESULT is given directly or derived from a component error, and
 * logs the message through PluginFramework when the exception is constructed. The component-error
 * overloads add the error, cast to short, to LcaClass.LcaErrorCode; the default 20000 gives
 * 0x80040000 + 0x4E20 = 0x80044E20. The cast keeps only the low 16 bits as a signed value, so
 * values above 32767 lower the code instead. The format overloads run string.Format first, so a
 * malformed format throws FormatException before anything is logged. A call with just one string
 * binds to the message overload, so braces in it stay unformatted.
 */
using Garmetec.LNS.Interop;

namespace Garmetec.LNS.Plugin
{
    /// <summary>
    /// Custom exception when fails to run plugin framework
    /// </summary>
    public class PluginException
        : System.Runtime.InteropServices.COMException
    {
        #region Construction

        /// <summary>
        /// Constructs a <see cref="PluginException"/> exception.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="errorCode">Code indicating the reason for the exception.</param>
        public PluginException(string message, int errorCode)
            : base(message, errorCode)
        {
            // Logging happens here, not where the exception is thrown, so an instance that is
            // created but never thrown is still logged.
            PluginFramework.Error(message);
        }

        /// <summary>
        /// Constructs a <see cref="PluginException"/> exception.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="componentErr">Code indicating the reason for the exception.</param>
        public PluginException(string message, EnumComponentErrs componentErr)
            : this(message, LcaClass.LcaErrorCode + (short)componentErr)
        {
        }

        /// <summary>
        /// Constructs a <see cref="PluginException"/> with the default component error code.
        /// </summary>
        /// <param name="message">Error message.</param>
        public PluginException(string message)
            : this(message, EnumComponentErrs.Generic)
        {
        }

        /// <summary>
        /// Constructs a <see cref="PluginException"/> exception.
        /// Constructs and propagates exception messages:
        /// Will construct a message from a string format and arguments
        /// Will then propogate this message to the log.
        /// </summary>
        /// <param name="componentErr">Code indicating the reason for the exception.</param>
        /// <param name="format">Error message string format.</param>
        /// <param name="args">Error message format arguments.</param>
        public PluginException(EnumComponentErrs componentErr, string format, params object[] args)
            : this(string.Format(format, args), componentErr)
        {
        }

        /// <summary>
        /// <para>
        /// Constructs a <see cref="PluginException"/> with the default component error code.
        /// The <see cref="string.Format(string,object[])"/> method will be used to format the exception message.
        /// </para>
        /// </summary>
        /// <param name="format">An exception format that contains zero or
        /// more format items, which correspond to objects in the <paramref name="args"/> array.
        /// See <a href="http://msdn.microsoft.com/en-us/library/yk1zcxh7.aspx">msdn: Composite Formatting</a>.
        /// </param>
        /// <param name="args">To explicitly convert using a particular type, use
        /// the <see cref="System.IConvertible"/> methods, such as <see cref="System.IConvertible.ToBoolean()"/>.
        /// </param>
        public PluginException(string format, params object[] args)
            : this(string.Format(format, args), EnumComponentErrs.Generic)
        {
        }
        #endregion Construction
    }
}
