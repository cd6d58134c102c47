using BraviNo.CS.CyvaTor.Display.Controls;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>One field of a DataEntryControl: how it is entered, its label and text.</summary>
    public class DataField
    {
        public EntryType Type { get; private set; }
        public string Label { get; private set; }
        public string Text { get; set; }
        /// <summary>The field takes the height left over by the others.</summary>
        public bool IsLarge { get; private set; }
        public bool IsEditable { get; private set; }

        public DataField(EntryType type, string label, string text, bool isLarge, bool isEditable)
        {
            Type = type;
            Label = label;
            Text = text;
            IsLarge = isLarge;
            IsEditable = isEditable;
        }
    }
}
