/*
 * Lists four entry kinds: hidden, single line, multiline text and multiline editor.
 */
using System.ServiceModel;
using BraviNo.CS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display.Controls
{
	public enum EntryType
	{
		Hidden, SingleLine, MultilineText, MultilineEditor
	}
}
