/*
 * Wraps one value of type T, fixed at construction and read through Table.
 */
namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins.MessageStatistics
{
    public class ChartTable<T>
    {
        public T Table { get; private set; }
        public ChartTable(T table)
        {
            Table = table;
        }
    }
}
