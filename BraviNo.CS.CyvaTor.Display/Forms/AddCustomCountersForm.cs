/*
 * Lets the user choose a performance counter category, then one of its instances, then tick
 * counter names. PerfCounterInstances turns the ticked names into counters for the current
 * category and instance. Picking a category fills the instance list, and changing either list
 * refills the counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    /// <summary>Column order of the counter grid of CustomCountersViewForm.</summary>
    public enum DataGridviewColumnIndex { Select, CounterName, LastValue, Max, Min, CounterType, Category, Instance, Info }

    /// <summary>Picks counters of one category and instance.</summary>
    public class AddCustomCountersForm : BaseOKCancelForm
    {
        ComboBox cbCategory = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        ComboBox cbInstance = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        CheckedListBox clbCounters = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public AddCustomCountersForm()
        {
            Text = "Add counters";
            ClientSize = new System.Drawing.Size(450, 400);
            // Controls docked Top that are added later are laid out first, so the category box
            // ends up at the very top with the instance box under it, and the counter list fills
            // the rest.
            mainPanel.Controls.AddRange(new Control[] { clbCounters, cbInstance, cbCategory });
            cbCategory.SelectedIndexChanged += (s, e) =>
            {
                // When instances exist, selecting index 0 already fires the instance handler and
                // lists counters. The explicit ListCounters call below also covers categories that
                // have no instances.
                cbInstance.Items.Clear();
                cbInstance.Items.AddRange(Category.GetInstanceNames().OrderBy(i => i).ToArray());
                if (cbInstance.Items.Count > 0) cbInstance.SelectedIndex = 0;
                ListCounters();
            };
            cbInstance.SelectedIndexChanged += (s, e) => ListCounters();
            // Filling the list selects nothing, so instances and counters stay empty until the
            // user picks a category.
            cbCategory.Items.AddRange(PerformanceCounterCategory.GetCategories().Select(c => c.CategoryName).OrderBy(n => n).ToArray());
        }

        /// <summary>
        /// A new category object is built from the current selection on every read, so it requires
        /// a category to be selected.
        /// </summary>
        PerformanceCounterCategory Category { get { return new PerformanceCounterCategory((string)cbCategory.SelectedItem); } }

        /// <summary>
        /// An empty string means there is no instance, as in a category without instances.
        /// </summary>
        string Instance { get { return (string)cbInstance.SelectedItem ?? ""; } }

        void ListCounters()
        {
            clbCounters.Items.Clear();
            // Categories without an instance are listed through the overload that takes no
            // instance name.
            var counters = Instance.Length > 0 ? Category.GetCounters(Instance) : Category.GetCounters();
            clbCounters.Items.AddRange(counters.Select(c => c.CounterName).ToArray());
        }

        public IEnumerable<PerformanceCounter> PerfCounterInstances
        {
            // The query is lazy. Counters are created only when it is enumerated, each enumeration
            // creates new ones, and they use the category and instance selected at that time.
            get { return clbCounters.CheckedItems.Cast<string>().Select(n => new PerformanceCounter(Category.CategoryName, n, Instance)); }
        }
    }
}
