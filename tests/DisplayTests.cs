/*
 * Tests display parts that need no running console. It covers the perf counter viewer run in this
 * process on an STA thread and driven by a WinForms timer, the counter collection reached by
 * reflection, the event monitor's restart, the config validators, and XSD validation run in a
 * separate csharp process. RunSta hosts the UI work on a thread of its own and rethrows its
 * failure on the test thread. Descendants is shared with the console tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DynamicHosting;
using Xunit;
using ZedGraph;

namespace Tests
{
    public class DisplayTests
    {
        /// <summary>Runs a UI action on an STA thread of its own; its failure fails the test.</summary>
        static void RunSta(Action action)
        {
            Exception error = null;
            // An exception on that thread would otherwise not reach xunit, so it is kept and
            // rethrown, wrapped, after the join.
            var t = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Waits up to two minutes; a UI that hangs fails the test instead of blocking it.
            Assert.True(t.Join(TimeSpan.FromMinutes(2)), "the UI did not finish");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        internal static System.Collections.Generic.IEnumerable<Control> Descendants(Control c)
        {
            // Depth first, each child followed by its own descendants; the control itself is not
            // included.
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(Descendants(k)));
        }

        [Fact]
        public void PerfCounter_viewer_charts_a_picked_counter()
        {
            var charted = false;
            Form viewer = null;
            RunSta(() =>
            {
                // The viewer, which the perf-counter view's Custom View starts, opens its counter picker; the timer picks a counter, then closes the viewer once charted.
                var timer = new System.Windows.Forms.Timer { Interval = 1000 };
                timer.Tick += (s, e) =>
                {
                    // The last visible open form is the counter picker while it is open, and the
                    // viewer afterwards.
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    if (form is AddCustomCountersForm)
                    {
                        Descendants(form).OfType<ComboBox>().Last().SelectedItem = "Process"; // and its first instance
                        var counters = Descendants(form).OfType<CheckedListBox>().Single();
                        counters.SetItemChecked(counters.Items.IndexOf("Working Set"), true);
                        Descendants(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    }
                    else if ((viewer = form) != null && (charted = Descendants(form).OfType<ZedGraphControl>().Single().GraphPane.CurveList["Working Set"]?.Points.Count > 1)) form.Close();
                };
                timer.Start();
                // Runs the viewer's entry point on this thread; it returns only after the timer
                // closes the viewer.
                Assembly.Load("BraviNo.CS.CyvaTor.PerfCounterViewer").EntryPoint.Invoke(null, null);
                // The closed viewer's sampling worker ends.
                var worker = (System.ComponentModel.BackgroundWorker)typeof(CustomCountersViewForm).GetField("_uiWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
                // Pumps messages for at most 100 × 100 ms, that is 10 s, while the worker
                // finishes.
                for (int i = 0; i < 100 && worker.IsBusy; i++) { Application.DoEvents(); Thread.Sleep(100); }
                Assert.False(worker.IsBusy);
            });
            Assert.True(charted);
        }

        [Fact]
        public void Counters_differing_only_by_instance_are_both_kept()
        {
            var type = typeof(EventMonitor).Assembly.GetType("BraviNo.CS.CyvaTor.Display.Lib.PerfCounterStateCollection");
            // The type is internal, and true lets Activator call its non-public constructor.
            var counters = Activator.CreateInstance(type, true);
            foreach (var instance in new[] { "a", "b" })
                type.GetMethod("AddOrInsert").Invoke(counters, new object[] { "node", new[] { new System.Diagnostics.PerformanceCounter("Process", "Working Set", instance, true) } });
            // Looking up instance b must still find a counter, so the second add did not replace
            // the first.
            Assert.NotNull(type.GetMethod("GetCounter").Invoke(counters, new object[] { "node", "Working Set", "b" }));
        }

        [Fact]
        public void Event_monitor_starts_again_right_after_a_stop()
        {
            RunSta(() =>
            {
                var monitor = new EventMonitor();
                monitor.Start();
                monitor.Stop();
                monitor.Start();
                monitor.Stop();
            });
        }

        [Fact]
        public void Config_validators_report_each_document_on_its_own_and_an_unreachable_database()
        {
            var xsd = new DotNetConfigXsdValidator();
            // A root other than configuration fails schema validation.
            Assert.False(xsd.Validate("<notconfig/>").First);
            // Each document is validated by a separate call; a valid one gives true and an empty
            // message.
            Assert.Equal(Tuple.Create(true, ""), Tuple.Create(xsd.Validate("<configuration />").First, xsd.Validate("<configuration />").Second));
            // Port 1 with a one-second connect timeout leaves the database unreachable, so the
            // validation must fail quickly.
            var external = new ExternalConnectionsAppConfigValidator().Validate("<configuration><connectionStrings><add name='db' providerName='System.Data.SqlClient'"
                + " connectionString='Data Source=127.0.0.1,1;Connect Timeout=1' /></connectionStrings></configuration>");
            Assert.False(external.First);
        }

        /// <summary>
        /// The check that the console's Validate runs on a thread of its own, in a Mono process of its own (csharp):
        /// there, unlike in this test host (legacy policy), a thread's exception ends the process.
        /// </summary>
        [Fact]
        public void Schema_validation_of_malformed_xml_fails_and_its_process_lives_on()
        {
            var script = Path.Combine(Install.TempDir(), "validate.csx");
            // The script prints the First result of validating mismatched tags.
            File.WriteAllText(script, "print(new BraviNo.CS.CyvaTor.Display.DotNetConfigXsdValidator().Validate(\"<a></b>\").First);");
            var csharp = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "csharp.exe");
            // Install.Run returns the exit code and the output; exit 0 and "False" mean validation
            // failed while the process lived on.
            var run = Install.Run(csharp, null, "-r:" + Path.Combine(Install.Dir, "BraviNo.CS.CyvaTor.Display.exe"), "-r:" + Path.Combine(Install.Dir, "BraviNo.CS.CyvaTor.Common.dll"), script);
            Assert.Equal(Tuple.Create(0, "False"), Tuple.Create(run.Item1, run.Item2.Trim()));
        }
    }
}
