using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace BraviNo.CS.CyvaTor.Display.Lib {
    /// <summary>
    /// Initialization partial for PerfCounterStateCollection
    /// </summary>
    partial class PerfCounterStateCollection {

        /// <summary>
        /// Adds a list of state objects in the collection for a 
        /// particular tree node.
        /// </summary>
        /// <param name="treeNodeName"></param>
        /// <param name="counters"></param>
        public void Add(string treeNodeName, PerformanceCounter[] counters) {
			// Replaces any existing list for this node, so its selection state is lost and every
			// counter starts unselected. A null array throws ArgumentNullException once the query
			// is enumerated.
			var states = from c in counters
						 select new PerfCounterState { Counter = c, IsSelected = false }; 
			// Convert the IEnumerable lists to List objects before adding (or state bags won't serialize)
			this._displayedCounters[treeNodeName] = states.ToList();
        }

    }
}
