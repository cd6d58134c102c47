using System.Xml.Schema;

namespace MexSupport
{
    internal static class XmlSchemaImportPruner
    {
        internal static bool IsSchemaImport(object item)
        {
            XmlSchemaImport imp = item as XmlSchemaImport;
            if (imp != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every XmlSchemaImport at or after counter and returns how many non-import items
        /// remain from counter on. Example: [Import, Include, Import, Redefine] with counter 0
        /// removes both imports and returns 2. Recursion depth grows by one for each kept item.
        /// </summary>
        internal static int RemoveSchemaImports(XmlSchema schema, int counter)
        {
            while (counter < schema.Includes.Count)
            {
                XmlSchemaObject item = schema.Includes[counter];
                if (!IsSchemaImport(item))
                {
                    return RemoveSchemaImports(schema, counter + 1) + 1;
                }
                // The counter is not advanced, because RemoveAt shifts the next item into this
                // index.
                schema.Includes.RemoveAt(counter);
            }
            return 0;
        }
    }
}
