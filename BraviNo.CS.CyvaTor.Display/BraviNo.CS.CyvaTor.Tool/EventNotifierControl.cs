/*
 * Shows a single notice line made of an image, a text and a small close button, and passes the
 * close click on to subscribers as the _CloseClicked event with this control as sender. SetMessage
 * replaces the image and text in place.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Tool
{
    /// <summary>A one-line notice with an image and a close button.</summary>
    public class EventNotifierControl : UserControl
    {
        public delegate void CloseClick(object sender, EventArgs args);
        public event CloseClick _CloseClicked;

        PictureBox picture = new PictureBox { Dock = DockStyle.Left, Width = 20, SizeMode = PictureBoxSizeMode.CenterImage };
        Label message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

        public EventNotifierControl()
        {
            var close = new Button { Text = "x", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat };
            // The control itself is passed on as sender, not the button. With no subscriber the
            // click is ignored.
            close.Click += (s, e) => { if (_CloseClicked != null) _CloseClicked(this, e); };
            // The Fill label is added first. The side-docked picture and button added after it are
            // laid out first, so they claim their edges before the label takes the rest.
            Controls.Add(message);
            Controls.Add(picture);
            Controls.Add(close);
        }

        public void SetMessage(Image image, string text)
        {
            picture.Image = image;
            message.Text = text;
        }
    }
}
