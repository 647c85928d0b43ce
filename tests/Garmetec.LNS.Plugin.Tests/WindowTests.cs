/*
 * Tests how a plug-in and its PluginFormBase window are tied together. For each test a new plug-in
 * is linked to a new form through PluginForm. The form is disposed afterwards, which also covers
 * tests that leave it shown. The geometry, state and visibility properties of ILnsPlugin read and
 * write the form's own values in both directions. Whether closing the form hides it or disposes it
 * depends on the plug-in type's MultiObject setting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garmetec.LNS.Plugin;
using Xunit;

namespace Garmetec.LNS.Plugin.Tests
{
    public class WindowTests : IDisposable
    {
        private readonly TestPlugin _Plugin = TestPlugin.Create();
        private readonly PluginFormBase _Form = new PluginFormBase();

        public WindowTests()
        {
            // Assigning PluginForm is the link every test relies on; the form's back-link to the
            // plug-in is checked separately.
            _Plugin.PluginForm = _Form;
        }

        public void Dispose()
        {
            _Form.Dispose();
        }

        [Fact]
        public void GeometryAndStateAreTheForms()
        {
            ILnsPlugin plugin = _Plugin;

            plugin.Left = 40;
            plugin.Top = 30;
            plugin.Width = 300;
            plugin.Height = 200;
            Assert.Equal(new Rectangle(40, 30, 300, 200), _Form.Bounds);

            _Form.SetBounds(50, 60, 320, 240);
            // The getters read the form live, so bounds set on the form show up through the
            // plug-in without going through it.
            Assert.Equal(new int[] { 50, 60, 320, 240 }, new int[] { plugin.Left, plugin.Top, plugin.Width, plugin.Height });

            plugin.Minimized = true;
            Assert.Equal(FormWindowState.Minimized, _Form.WindowState);
            _Form.WindowState = FormWindowState.Normal;
            Assert.False(plugin.Minimized);

            plugin.Visible = true;
            Assert.True(_Form.Visible);
            _Form.Hide();
            Assert.False(plugin.Visible);
        }

        [Fact]
        public void VisibleActivatesTheFormAndThePlugin()
        {
            ((ILnsPlugin)_Plugin).Visible = true;

            Assert.True(_Form.Visible);
            Assert.Same(_Plugin, _Form.Plugin);
            // Showing the window activates the plug-in exactly once, and the form records which
            // plug-in it belongs to.
            Assert.Equal(1, _Plugin.Activations);
        }

        [Fact]
        public void AMultiUsePluginsFormHidesWhenClosed()
        {
            // Marks the plug-in type as supporting multiple objects, which switches Close from
            // disposing the form to hiding it.
            _Plugin.PluginType.info.MultiObject = Feature.Supported;
            ((ILnsPlugin)_Plugin).Visible = true;

            _Form.Close();

            // The form survives the close and stays linked, so the plug-in can show it again.
            Assert.False(_Form.IsDisposed);
            Assert.False(_Form.Visible);
            Assert.Same(_Form, _Plugin.PluginForm);
        }

        [Fact]
        public void ASingleUsePluginsFormClosesAndDropsTheBackLink()
        {
            ((ILnsPlugin)_Plugin).Visible = true;

            _Form.Close();

            // Without multi-object support, closing disposes the form and clears the link in both
            // directions.
            Assert.True(_Form.IsDisposed);
            Assert.Null(_Plugin.PluginForm);
            Assert.Null(_Form.Plugin);
        }
    }
}
