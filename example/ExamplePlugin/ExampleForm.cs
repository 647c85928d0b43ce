/*
 * A window that fills itself with one list box and, whenever ActivatePlugin runs, rebuilds that
 * list from the plug-in's Plugin.Actions, one row per action.
 */
using System.Windows.Forms;
using Garmetec.LNS.Plugin;

namespace Garmetec.LNS.Example
{
    /// <summary>
    /// Lists the actions that the plug-in was sent, once it is activated.
    /// </summary>
    public class ExampleForm : PluginFormBase
    {
        private readonly ListBox _Actions = new ListBox();

        public ExampleForm()
        {
            Text = "Example Plug-In";
            Width = 640;
            Height = 240;
            _Actions.Dock = DockStyle.Fill;
            Controls.Add(_Actions);
        }

        protected override void ActivatePlugin()
        {
            // Clearing first keeps rows from an earlier activation from staying. Each row shows
            // command id, class id, the quoted object name, then the decoded object's type name,
            // or "(not decoded)" when LcaObject is null.
            _Actions.Items.Clear();
            foreach (PluginAction action in Plugin.Actions)
            {
                _Actions.Items.Add(string.Format("{0} {1} \"{2}\": {3}", action.CommandId, action.ComponentClassId,
                    action.ObjectName, action.LcaObject == null ? "(not decoded)" : action.LcaObject.GetType().Name));
            }
        }
    }
}
