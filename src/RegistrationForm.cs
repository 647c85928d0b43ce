/*
 * The window of a plug-in program started with no arguments, so that the user can manage its
 * registration state: Register does what -regplugin does, Unregister what -unregplugin does, and
 * the status line says how many plug-ins were registered or removed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garmetec.LNS.Plugin
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class RegistrationForm : Form
    {
        private readonly PluginServerBase _Server;
        private readonly Label _Status = new Label();

        public RegistrationForm(PluginServerBase server)
        {
            _Server = server;

            Text = Application.ProductName;
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            Button register = new Button();
            register.Text = "Register";
            register.SetBounds(20, 20, 150, 30);
            register.Click += new EventHandler(OnRegister);

            Button unregister = new Button();
            unregister.Text = "Unregister";
            unregister.SetBounds(190, 20, 150, 30);
            unregister.Click += new EventHandler(OnUnregister);

            _Status.SetBounds(20, 65, 320, 30);
            _Status.Text = "Register the plug-ins with LNS, or remove them.";

            Controls.AddRange(new Control[] { register, unregister, _Status });
        }

        private void OnRegister(object sender, EventArgs e)
        {
            PluginServerBase.RegisterCOM();
            int count = _Server.RegisterPlugIns();
            _Status.Text = String.Format("Registered {0} plug-in(s).", count);
        }

        private void OnUnregister(object sender, EventArgs e)
        {
            int count = _Server.UnregisterPlugIns();
            PluginServerBase.UnregisterCOM();
            _Status.Text = String.Format("Unregistered {0} plug-in(s).", count);
        }
    }
}
