using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AnalogMeter;
using buttonImage;

namespace KRR5Maneger.Tests
{
    /// <summary>The main window, driven the way a user drives it, on the tests' one UI thread.</summary>
    class Manager : IDisposable
    {
        public const string StandIn = "KRR-6FS receiver (stand-in)";
        public static readonly string State = Environment.GetEnvironmentVariable("KRR_DEVICE_STATE");

        public readonly global::KRR5Maneger.KRR5Maneger Form = new global::KRR5Maneger.KRR5Maneger();
        /// <summary>Captions of the dialogs the window showed; each was closed as it came.</summary>
        public readonly List<string> Dialogs = new List<string>();
        /// <summary>Every text the status line showed, in order.</summary>
        public readonly List<string> Statuses = new List<string>();
        readonly System.Windows.Forms.Timer dialogCloser = new System.Windows.Forms.Timer { Interval = 100 };

        public Manager()
        {
            dialogCloser.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                {
                    Dialogs.Add(dialog.Text);
                    dialog.Close();
                }
            };
            dialogCloser.Start();
            StatusLabel.TextChanged += (s, e) => Statuses.Add(Status);
            Form.Show();
            Pump(200);
        }

        // Mono's WindowsFormsSynchronizationContext posts to a control made on the first UI thread,
        // so every window of the tests lives on this one thread.
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

        static Manager()
        {
            var thread = new Thread(() =>
            {
                foreach (Action work in uiWork.GetConsumingEnumerable()) work();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs a test body on the UI thread.</summary>
        public static void Run(Action body)
        {
            Exception failure = null;
            var done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        /// <summary>Runs a test body on the UI thread with a main window that is disposed after it.</summary>
        public static void RunWindow(Action<Manager> body) => Run(() =>
        {
            using (var manager = new Manager()) body(manager);
        });

        public static bool WaitFor(Func<bool> done, int ms = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < ms)
            {
                Pump(10);
            }
            return done();
        }

        public static void Pump(int ms)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (watch.ElapsedMilliseconds < ms);
        }

        public static void SetState(string line) => File.WriteAllText(State, line + "\n");

        public T Find<T>(string name) where T : Control => (T)Form.Controls.Find(name, true)[0];
        ToolStripItem StatusLabel => Find<StatusStrip>("statusStrip1").Items["statusLabel"];
        public string Status => StatusLabel.Text;
        public string Rate => Find<Label>("bandrateLabel").Text;
        public ComComboBox.ComComboBox Com => Find<ComComboBox.ComComboBox>("comComboBox");
        public buttonImageViewClass Picture => Find<TableLayoutPanel>("krrTableLayoutPanel").Controls.OfType<buttonImageViewClass>().Single();
        public int[] Meters => Find<GroupBox>("analogGroupBox").Controls.OfType<Analogmeter>().Select(m => m.dataValue).ToArray();
        public SerialPort Port => (SerialPort)typeof(global::KRR5Maneger.KRR5Maneger)
            .GetField("serialport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

        /// <summary>Opens the drop-down, keeps it open for openMs without handling messages, and closes it on the first entry that starts with the text.</summary>
        public void Choose(string entry, int openMs = 0)
        {
            Raise(Com, typeof(ComboBox), "OnDropDown", EventArgs.Empty);
            Thread.Sleep(openMs);
            Com.SelectedIndex = Com.Items.Cast<string>().ToList().FindIndex(s => s.StartsWith(entry));
            Raise(Com, typeof(ComboBox), "OnDropDownClosed", EventArgs.Empty);
            Pump(50);
        }

        /// <summary>Puts the pointer at (x, y) of the picture and clicks there.</summary>
        public void ClickPicture(int x, int y) => Click(Picture, x, y);

        public static void Click(buttonImageViewClass picture, int x, int y)
        {
            Cursor.Position = picture.PointToScreen(new System.Drawing.Point(x, y));
            Raise(picture, typeof(Control), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            Raise(picture, typeof(Control), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Pump(50);
        }

        public static void Raise(Control control, Type type, string method, EventArgs e) =>
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });

        public void Dispose()
        {
            // Polling ends by itself once the port is closed; the window goes after it.
            Port.Close();
            Pump(300);
            dialogCloser.Dispose();
            Form.Dispose();
        }
    }
}
