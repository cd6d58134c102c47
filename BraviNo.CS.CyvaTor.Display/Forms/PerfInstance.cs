/*
 * Immutable description of one performance counter by category, instance and counter name.
 */
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display.Controls;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    public class PerfInstance
    {
        public string CategoryName { get; private set; }
        public string InstanceName { get; private set; }
        public string CounterName { get; private set; }

        public PerfInstance(string categoryName, string instName, string counterName)
        {
            CategoryName = categoryName;
            InstanceName = instName;
            CounterName = counterName;
        }

        /// <summary>
        /// Returns a new object keeping category and counter but with another instance name; this
        /// one is unchanged.
        /// </summary>
        public PerfInstance RecreateWith(string instanceName)
        {
            return new PerfInstance(CategoryName, instanceName, CounterName);
        }
    }
}
