using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DynamicHosting;
using Xunit;

namespace Tests
{
    public class DisplayTests
    {
        /// <summary>Runs a UI action on an STA thread of its own; its failure fails the test.</summary>
        static void RunSta(Action action)
        {
            Exception error = null;
            var t = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(TimeSpan.FromMinutes(2)), "the UI did not finish");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        internal static System.Collections.Generic.IEnumerable<Control> Descendants(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(Descendants(k)));
        }

        [Fact]
        public void PerfCounter_viewer_opens_its_form()
        {
            string[] opened = null;
            RunSta(() =>
            {
                // The viewer opens its counter picker at once; the timer notes the open forms, then closes them, the last first.
                var timer = new System.Windows.Forms.Timer { Interval = 3000 };
                timer.Tick += (s, e) =>
                {
                    var forms = Application.OpenForms.Cast<Form>().ToArray();
                    if (opened == null) opened = forms.Select(f => f.GetType().Name).ToArray();
                    if (forms.Length > 0) forms.Last().Close();
                };
                timer.Start();
                Assembly.Load("BraviNo.CS.CyvaTor.PerfCounterViewer").EntryPoint.Invoke(null, null);
            });
            Assert.Contains("CustomCountersViewForm", opened);
            Assert.Contains("AddCustomCountersForm", opened);
        }
    }
}
