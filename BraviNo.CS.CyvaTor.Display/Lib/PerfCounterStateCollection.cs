using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace BraviNo.CS.CyvaTor.Display.Lib {
    /// <summary>
    /// A collection class that keeps track of which Performance counters
    /// are displayed.  It keeps track at a tree node level, keyed by the
    /// tree node name.
    /// </summary>
    partial class PerfCounterStateCollection {

        /// <summary>
        /// This is the central point of the collection, the counter states
        /// keyed by tree node name.
        /// </summary>
		Dictionary<string, List<PerfCounterState>> _displayedCounters;

        /// <summary>
        /// Constructor
        /// </summary>
        public PerfCounterStateCollection() {
            _displayedCounters = new Dictionary<string, List<PerfCounterState>>();
        }
                

        /// <summary>
        /// Adds or insere a list of state objects in the collection for a 
        /// particular tree node.
        /// If any of the entries are not in the collection, they are added and
        /// the non-contained entries are returned.
        /// </summary>
        /// <param name="treeNodeName"></param>
        /// <param name="counters"></param>
        /// <returns>The newly added counters to the list</returns>
		public IEnumerable<PerfCounterState> AddOrInsert(string treeNodeName, PerformanceCounter[] counters) {
            // A list of the newly added objects to return, starts as empty list
            // and added to if needed
            List<PerfCounterState> newList = new List<PerfCounterState>();

            // If the collection already has an entry for this tree node, just 
            // insert the entries as needed and return the newly added ones, 
            // else add all the entries and list as false (not displayed)
            // the newly added ones and return them.
			if (_displayedCounters.ContainsKey(treeNodeName)) {

				// Snapshot taken before the loop, so counters added below are not checked against
				// each other; two input counters with the same name, type and instance are both added.
				PerfCounterState[] currentCounters = _displayedCounters[treeNodeName].ToArray();
				// Loop through input array, add each entry if it does not exist in the list already, and
				// then add it to the newly added list to return.
                PerfCounterState newEntry;
                foreach (PerformanceCounter counter in counters) {
                    // An existing entry matches on counter name, counter type and instance name, so
                    // a counter differing only by instance is added.
                    if (currentCounters.FirstOrDefault(c => (c.Counter.CounterName == counter.CounterName) && (c.Counter.CounterType == counter.CounterType) && (c.Counter.InstanceName == counter.InstanceName)) == null) {
						newEntry = new PerfCounterState { Counter = counter, IsSelected = false };
						_displayedCounters[treeNodeName].Add(newEntry);
						newList.Add(newEntry);
                    }
                }
            }
            else {
                // Unknown node: every counter is added unselected, and all of them are returned as
                // new.
                this.Add(treeNodeName, counters);
                newList.AddRange(_displayedCounters[treeNodeName]);
            }

            // Return the newly added list
            return newList;
        }


        /// <summary>
        /// Returns the entire list of state objects in the collection for 
        /// a particular tree node.
        /// </summary>
        /// <param name="treeNodeName"></param>
        /// <returns></returns>
		public List<PerfCounterState> GetCounters(string treeNodeName) {
			// Throws KeyNotFoundException for an unknown node, so check Contains first. This
			// returns the stored list itself, so changes to it change the collection.
			return _displayedCounters[treeNodeName];
		}

		/// <summary>
		/// Set a counter to be selected
		/// </summary>
		/// <param name="treeNodeName"></param>
		/// <param name="counterName"></param>
		/// <param name="instanceName"></param>
		public PerformanceCounter Select(string treeNodeName, string counterName, string instanceName) {
			// DoSelect returns null when the node or counter is unknown, and reading Counter then
			// throws NullReferenceException. The counter must already exist.
			return this.DoSelect(treeNodeName, counterName, instanceName, true).Counter;
		}

		/// <summary>
		/// Set a counter to be unselected
		/// </summary>
		/// <param name="treeNodeName"></param>
		/// <param name="counterName"></param>
		/// <param name="instanceName"></param>
		public PerformanceCounter UnSelect(string treeNodeName, string counterName, string instanceName) {
			return this.DoSelect(treeNodeName, counterName, instanceName, false).Counter;
		}

		/// <summary>
		/// Returns if values exist in the collection for specified tree node
		/// </summary>
		/// <param name="treeNodeName"></param>
		/// <returns></returns>
		public bool Contains(string treeNodeName) {
			return _displayedCounters.ContainsKey(treeNodeName);
		}

		/// <summary>
		/// Sets the state (called from either public method above.  Private because it's argument exposes
		/// the internal classes.
		/// </summary>
		/// <param name="treeNodeName"></param>
		/// <param name="counterName"></param>
		/// <param name="instanceName"></param>
		/// <param name="isSelected"></param>
		private PerfCounterState DoSelect(string treeNodeName, string counterName, string instanceName, bool isSelected) {
			// A counter that is not found is left alone and null is passed back to the caller.
			PerfCounterState counter = this.GetCounter(treeNodeName, counterName, instanceName);
			if (counter != null) {
				counter.IsSelected = isSelected;
			}
			return counter;
		}

		/// <summary>
		/// Return a specific PerfCounterState
		/// </summary>
		/// <param name="treeNodeName"></param>
		/// <param name="counterName"></param>
		/// <param name="instanceName"></param>
		/// <returns></returns>
		public PerfCounterState GetCounter(string treeNodeName, string counterName, string instanceName) {
			List<PerfCounterState> states;
			// TryGetValue makes an unknown node return null instead of throwing.
			if (_displayedCounters.TryGetValue(treeNodeName, out states)) {
                // Matches on name and instance and takes the first hit; counter type is not
                // compared here, unlike the match in AddOrInsert.
                return states.FirstOrDefault(c => c.Counter.CounterName == counterName && c.Counter.InstanceName == instanceName);
			}
			return null;
		}

    }
}
