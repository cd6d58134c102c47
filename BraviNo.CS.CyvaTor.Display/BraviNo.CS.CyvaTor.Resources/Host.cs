/*
 * Serves the programs' bitmaps, window icon and configuration schema text through static
 * properties that compute their value afresh on every read. Every bitmap getter calls Blank with a
 * side length, so each read yields a new, unshared Bitmap that the caller owns and should dispose.
 * The icon is made the same way from a 16-pixel bitmap's icon handle. Both schema properties
 * return one and the same XSD text. The two empty subclasses that follow expose these members
 * under the other names the code uses.
 */
using System.Drawing;

namespace BraviNo.CS.CyvaTor.Resources
{
    /// <summary>
    /// The programs' images, icon and configuration schemas. The images are blank placeholders of
    /// their size, made in code; both schemas accept any .NET configuration file (root
    /// "configuration"), since the framework's own schema is not at hand.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Builds a square bitmap of size by size pixels in the default 32-bit ARGB format, so
        /// every pixel starts transparent.
        /// </summary>
        static Bitmap Blank(int size)
        {
            return new Bitmap(size, size);
        }

        /// <summary>
        /// Each of these getters returns a fresh 16 by 16 bitmap. Two reads of the same property
        /// give two distinct objects, not a cached one.
        /// </summary>
        public static Bitmap arrow_circle_double { get { return Blank(16); } }
        public static Bitmap arrow_small { get { return Blank(16); } }
        public static Bitmap binocular__arrow { get { return Blank(16); } }
        public static Bitmap block_small { get { return Blank(16); } }
        public static Bitmap broom { get { return Blank(16); } }
        public static Bitmap bullet_purple { get { return Blank(16); } }
        public static Bitmap chartGreen_16x16 { get { return Blank(16); } }
        public static Bitmap chart_up_color { get { return Blank(16); } }
        public static Bitmap computer { get { return Blank(16); } }
        public static Bitmap control { get { return Blank(16); } }
        public static Bitmap control_blue { get { return Blank(16); } }
        public static Bitmap control_pause { get { return Blank(16); } }
        public static Bitmap control_power { get { return Blank(16); } }
        public static Bitmap control_stop_square { get { return Blank(16); } }
        public static Bitmap cross_small_circle { get { return Blank(16); } }
        public static Bitmap disk { get { return Blank(16); } }
        public static Bitmap document_globe { get { return Blank(16); } }
        public static Bitmap drive_globe { get { return Blank(16); } }
        public static Bitmap exclamation_small_red { get { return Blank(16); } }
        public static Bitmap folder { get { return Blank(16); } }
        public static Bitmap folder__arrow { get { return Blank(16); } }
        public static Bitmap folder__plus { get { return Blank(16); } }
        public static Bitmap folder_horizontal_open { get { return Blank(16); } }
        public static Bitmap folder_web { get { return Blank(16); } }
        public static Bitmap folder_web_gray { get { return Blank(16); } }
        public static Bitmap funnel { get { return Blank(16); } }
        public static Bitmap globe_gray_med { get { return Blank(16); } }
        public static Bitmap globe_green { get { return Blank(16); } }
        public static Bitmap globe_green_med { get { return Blank(16); } }
        public static Bitmap information_balloon { get { return Blank(16); } }
        public static Bitmap magnifier_zoom { get { return Blank(16); } }
        public static Bitmap minus_circle { get { return Blank(16); } }
        public static Bitmap paper_content_pencil_16 { get { return Blank(16); } }
        public static Bitmap plus { get { return Blank(16); } }
        public static Bitmap receipt__plus { get { return Blank(16); } }
        public static Bitmap server { get { return Blank(16); } }
        public static Bitmap SvcConfigEditor_16 { get { return Blank(16); } }
        public static Bitmap task__pencil { get { return Blank(16); } }
        public static Bitmap tick { get { return Blank(16); } }
        public static Bitmap wait_16 { get { return Blank(16); } }
        public static Bitmap website1 { get { return Blank(16); } }
        /// <summary>
        /// This is the only 48-pixel image. Its name suggests a large variant of
        /// paper_content_pencil_16, but the size comes only from the argument given to Blank.
        /// </summary>
        public static Bitmap paper_content_pencil_48 { get { return Blank(48); } }

        /// <summary>
        /// A new 16-pixel bitmap is made on each read, and the Icon wraps the handle that GetHicon
        /// returns for it.
        /// </summary>
        public static Icon webservice2 { get { return Icon.FromHandle(Blank(16).GetHicon()); } }

        public static string DotNetConfig
        {
            get
            {
                // The schema declares a single root element, configuration. Any number of child
                // elements and any attributes are allowed, and processContents skip means their
                // content is never checked, so any file with that root validates.
                return @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""configuration"">
    <xs:complexType>
      <xs:sequence><xs:any minOccurs=""0"" maxOccurs=""unbounded"" processContents=""skip"" /></xs:sequence>
      <xs:anyAttribute processContents=""skip"" />
    </xs:complexType>
  </xs:element>
</xs:schema>";
            }
        }

        /// <summary>
        /// Returns the same text as DotNetConfig, so both properties accept exactly the same
        /// documents.
        /// </summary>
        public static string DotNetConfig35 { get { return DotNetConfig; } }
    }
}

namespace BraviNo.CS.CyvaTor
{
    /// <summary>The resources as most files name them (Host.x).</summary>
    public class Host : Resources.Host { }
}

namespace BraviNo.CS.CyvaTor.Administration.Properties
{
    /// <summary>The resources as the node factories alias them.</summary>
    public class Resources : BraviNo.CS.CyvaTor.Resources.Host { }
}
