/*
 * Builds a two-column form with one label and text box per field, together with Save and optional
 * Delete buttons. On Save, the edited texts are written back into the same DataField objects
 * before the whole sequence is passed to the save callback, so the callback sees the new values on
 * the objects it may already hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Controls
{
    /// <summary>
    /// Edits one record: a labelled box per visible field. Save copies the texts back into the
    /// fields and hands them to save; Delete (shown when delete is given) hands over the id.
    /// </summary>
    public class DataEntryControl : UserControl
    {
        /// <summary>
        /// Builds an empty control with no table and no buttons.
        /// </summary>
        public DataEntryControl()
        {
        }

        public DataEntryControl(int id, IEnumerable<DataField> fields, Action<IEnumerable<DataField>> save, Action<int> delete)
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            var boxes = new Dictionary<DataField, TextBox>();
            // Hidden fields get no box, so Save leaves their Text unchanged, but they are still
            // part of the sequence passed to save.
            foreach (var f in fields.Where(f => f.Type != EntryType.Hidden))
            {
                // Every type other than SingleLine, including any large type, gets a multiline box
                // with both scroll bars.
                var multiline = f.Type != EntryType.SingleLine;
                var box = new TextBox { Text = f.Text, ReadOnly = !f.IsEditable, Multiline = multiline, Dock = DockStyle.Fill };
                if (multiline) box.ScrollBars = ScrollBars.Both;
                // Large fields share the leftover height through percent rows. Other rows have a
                // fixed height of 80 pixels when multiline and 26 pixels otherwise.
                table.RowStyles.Add(f.IsLarge ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.Absolute, multiline ? 80 : 26));
                table.Controls.Add(new Label { Text = f.Label, AutoSize = true });
                table.Controls.Add(box);
                boxes[f] = box;
            }
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            var btnSave = new Button { Text = "Save" };
            btnSave.Click += (s, e) =>
            {
                // Read-only boxes are copied back as well, and since their text cannot be edited
                // their fields keep the same value.
                foreach (var kv in boxes) kv.Key.Text = kv.Value.Text;
                save(fields);
            };
            buttons.Controls.Add(btnSave);
            if (delete != null)
            {
                var btnDelete = new Button { Text = "Delete" };
                btnDelete.Click += (s, e) => delete(id);
                buttons.Controls.Add(btnDelete);
            }
            // The Fill table is added before the bottom-docked button strip, so the strip is laid
            // out first and the table fills the space above it.
            Controls.Add(table);
            Controls.Add(buttons);
        }
    }
}
