/*
 * Builds a netsh http command line from an action list, a sub-action list and an argument text
 * box, and exposes it through NetShCommand. Choosing an action refills the sub-action list, and
 * the text box turns grey while it holds the default arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    public partial class NetShForm : BaseOKCancelForm
    {
        private String _defaultText = "";
        public NetShForm()
            : base()
        {
            InitializeComponent();
            // Setting the index fires SelectedIndexChanged, which fills the sub-actions for "add"
            // and selects "urlacl", so both lists have a selection before NetShCommand is read.
            cbHttpAction.SelectedIndex = 0;
            _defaultText = String.Format("url=\"http://+:54321/MyService\" user=\"{0}\"", UIHelper.GetServiceHostUser());
            textBox1.Text = _defaultText;
        }

        public NetShForm(String url, String user)
            : this()
        {
            textBox1.Text = String.Format("url=\"{0}\" user=\"{1}\"", url, user);
        }

        public String NetShCommand
        {
            // With "add" and "urlacl" selected, this yields "netsh http add urlacl" followed by
            // the text box contents.
            get { return String.Format("netsh http {0} {1} {2}", this.cbHttpAction.SelectedItem.ToString(), this.cbHttpSubAction.SelectedItem.ToString(), this.textBox1.Text); }
        }

        private void cbHttpAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            var action = cbHttpAction.SelectedItem.ToString();
            if (action == "add" || action == "delete")
            {
                SetHttpSubActions(new String[] { "sslcert", "urlacl", "timeout" });
                cbHttpSubAction.SelectedIndex = 1;
            }

            if (cbHttpAction.SelectedItem.ToString() == "show")
            {
                SetHttpSubActions(new String[] { "sslcert", "urlacl", "timeout", "iplisten", "cachestate", "cacheparam" });
                cbHttpSubAction.SelectedIndex = 1;
            }
        }

        private void SetHttpSubActions(String[] actions)
        {
            this.cbHttpSubAction.Items.Clear();
            this.cbHttpSubAction.Items.AddRange(actions);            
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (textBox1.Text == _defaultText)
                textBox1.ForeColor = Color.Gray;
            else
                textBox1.ForeColor = Color.Black;

            // Text that differs from the default only by surrounding spaces is reset to it, which
            // raises TextChanged again and turns the text grey.
            if (textBox1.Text.Trim() == _defaultText)
                textBox1.Text = _defaultText;
        }
    }
}
