// Runs in namespace pulsar-pc of stubs/lan.sh, whose stand-ins answer from 10.99.1.2 and 10.99.2.2.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace Obbelix.Device.PulsarEthernet.Tests
{
    /// <summary>
    /// Each test starts the real program on its own thread, then drives its MainForm through
    /// UI-thread invokes, reflection on private members, and nftables rules on the test network.
    /// </summary>
    [TestFixture]
    public class MainFormTests
    {
        /// <summary>
        /// Expected rows have the form address|MAC|name|firmware, which is how Rows joins each
        /// item's subitem texts.
        /// </summary>
        const string Device1 = "10.99.1.2|00-1A-2B-3C-4D-5E|Пульсар М|v2.17";
        const string Device2 = "10.99.2.2|00-1A-2B-3C-4D-6F|Пульсар-Т|v3.01";

        MainForm form;
        Thread program;

        /// <summary>
        /// The list is looked up by control name on every use, so it always reflects the current
        /// form.
        /// </summary>
        ListView List { get { return (ListView)form.Controls["deviceList"]; } }

        [SetUp]
        public void StartProgram()
        {
            form = null;
            // Invoking the assembly entry point with null arguments runs Program.Main. The thread
            // is STA because Windows Forms requires a single-threaded apartment.
            program = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            // The assignment inside the condition keeps the MainForm that WaitFor finds.
            WaitFor(() => (form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null && form.Visible);
        }

        [TearDown]
        public void StopProgram()
        {
            // Deleting the table undoes any BlockProbe rule. If no rule was added, nft fails
            // quietly because its error output is redirected.
            Nft("delete table inet pulsartest");
            // The handle check skips tests that already closed the form, since Invoke needs a live
            // handle. Closing the form ends Application.Run, which lets the program thread be
            // joined.
            if (form.IsHandleCreated) OnUi(() => { CloseMessageBox(); form.Close(); return true; });
            Assert.IsTrue(program.Join(10000), "the program did not end");
        }

        [Test]
        public void ShownWindowSearchesAndListsEachDevice()
        {
            Assert.AreEqual("Менеджер сетевых устройств «Пульсар»", form.Text);
            WaitFor(() => Searching);
            WaitFor(() => Rows.Length == 2);
            CollectionAssert.AreEquivalent(new[] { Device1, Device2 }, Rows);
        }

        [Test]
        public void RefreshUpdatesMovedDeviceAndDropsSilentOne()
        {
            Answer("10.99.1.1", Reply("00-AA-00-00-00-01", "Пульсар\rv1"));
            WaitFor(() => Rows.Contains("10.99.1.1|00-AA-00-00-00-01|Пульсар|v1"));
            Answer("10.99.2.1", Reply("00-AA-00-00-00-01", "Пульсар\rv2"));
            WaitFor(() => Rows.Contains("10.99.2.1|00-AA-00-00-00-01|Пульсар|v2"));
            Assert.AreEqual(1, Rows.Count(r => r.Contains("00-AA-00-00-00-01")));
            WaitFor(() => !Rows.Any(r => r.Contains("00-AA-00-00-00-01")));
            CollectionAssert.AreEquivalent(new[] { Device1, Device2 }, Rows);
        }

        [Test]
        public void F5AndMenuItemStartManualSearch()
        {
            WaitFor(() => Rows.Length == 2 && Idle);
            // OnKeyUp is protected, so the F5 key-up reaches the list through reflection.
            BlockProbe();
            // Only a manual search reports its failure.
            foreach (Action press in new Action[] {
                () => typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(List, new object[] { new KeyEventArgs(Keys.F5) }),
                () => List.ContextMenuStrip.Items[0].PerformClick() })
            {
                // WhenIdle makes each press start a new manual search instead of landing during an
                // automatic one.
                WhenIdle(press);
                WaitFor(() => MessageText == "Нет доступа к локальной сети!");
                OnUi(CloseMessageBox);
            }
        }

        [Test]
        public void ManualSearchReportsPortInUse()
        {
            // Another program holds port 9999 on every address without SO_REUSEADDR (which Mono sets
            // unless ExclusiveAddressUse is on), so no adapter can be bound.
            using (UdpClient other = new UdpClient(AddressFamily.InterNetwork) { ExclusiveAddressUse = true })
            {
                // The bind runs on the UI thread only when idle, and the click follows it
                // immediately, so no automatic search can start in between.
                WhenIdle(() => { other.Client.Bind(new IPEndPoint(IPAddress.Any, 9999)); List.ContextMenuStrip.Items[0].PerformClick(); });
                WaitFor(() => MessageText == "Порт 9999 используется в другой программе!");
                OnUi(CloseMessageBox);
            }
        }

        [Test]
        public void FailedAutomaticRefreshStaysSilent()
        {
            WaitFor(() => Rows.Length == 2 && Idle);
            BlockProbe();
            // The next automatic search fails at once and, having heard no device, empties the list.
            WaitFor(() => Rows.Length == 0);
            // The pause gives a late message box time to appear before the test asserts that none
            // did.
            Thread.Sleep(1500);
            Assert.IsNull(MessageText);
        }

        [Test]
        public void ClosingDuringSearchEndsProgram()
        {
            // The FormClosed handler sets this flag on the UI thread, and it is read only after
            // the program thread has ended.
            bool searchEndedAtClose = false;
            WaitFor(() => Searching);
            OnUi(() =>
            {
                // The search has reported its end and closed its sockets on port 9999 (270F)
                // before the window is gone, so it calls the closed window no more.
                form.FormClosed += (sender, e) => searchEndedAtClose =
                    Finder == null && !File.ReadAllText("/proc/net/udp").Contains(":270F ");
                form.Close();
                return true;
            });
            Assert.IsTrue(program.Join(5000), "the program did not end");
            Assert.IsTrue(searchEndedAtClose);
        }

        [Test]
        public void RepliesAreReadByTheRules()
        {
            // Four replies are sent: one of only eight bytes, one whose second byte is 219, one
            // with empty text, and one with three text lines. Only the last two may appear. Empty
            // text shows as н/д for both name and firmware, and any lines after the second are
            // ignored.
            Answer("10.99.1.1",
                new byte[] { 218, 218, 1, 0, 0xBB, 0, 0, 0 },
                Reply("00-BB-00-00-00-02", "").Select((b, i) => i == 1 ? (byte)219 : b).ToArray(),
                Reply("00-BB-00-00-00-03", ""),
                Reply("00-BB-00-00-00-04", "Имя\rПрошивка\rЕщё строка"));
            WaitFor(() => Idle);
            CollectionAssert.AreEquivalent(new[] { Device1, Device2,
                "10.99.1.1|00-BB-00-00-00-03|н/д|н/д", "10.99.1.1|00-BB-00-00-00-04|Имя|Прошивка" }, Rows);
        }

        string[] Rows
        {
            get
            {
                // ListView items must be read on the thread that owns the control, so the read
                // goes through OnUi.
                return OnUi(() => List.Items.Cast<ListViewItem>()
                    .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))
                    .ToArray());
            }
        }

        bool Searching { get { return OnUi(() => form.Controls["searchPanel"].Visible); } }

        /// <summary>
        /// The private field finder is read by reflection, and a null value is taken to mean no
        /// search is running.
        /// </summary>
        object Finder { get { return typeof(MainForm).GetField("finder", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); } }

        bool Idle { get { return OnUi(() => Finder == null); } }

        /// <summary>
        /// The message box is found among the open forms by its caption.
        /// </summary>
        Form MessageBox { get { return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Pulsar Ethernet Lookup"); } }

        // Mono's message box keeps its text in the private field msgbox_text.
        string MessageText
        {
            get
            {
                // Returns null when no message box is open.
                return OnUi(() => MessageBox == null ? null :
                    (string)MessageBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessageBox));
            }
        }

        bool CloseMessageBox()
        {
            if (MessageBox != null) MessageBox.Close();
            return true;
        }

        T OnUi<T>(Func<T> action)
        {
            // Control.Invoke runs the delegate synchronously on the UI thread and returns its
            // result as an object, which is why the cast is needed.
            return (T)form.Invoke(action);
        }

        /// <summary>Runs start on the UI thread once no search is running.</summary>
        void WhenIdle(Action start)
        {
            // Checking for idle and starting in the same invoke means no search can begin between
            // the check and the start.
            WaitFor(() => OnUi(() => { bool idle = Finder == null; if (idle) start(); return idle; }));
        }

        static void WaitFor(Func<bool> condition)
        {
            // The condition is checked first, then re-checked every 50 ms, and the test fails
            // after 15 seconds.
            for (Stopwatch watch = Stopwatch.StartNew(); !condition(); Thread.Sleep(50))
                if (watch.ElapsedMilliseconds > 15000) Assert.Fail("timed out");
        }

        static byte[] Reply(string mac, string text)
        {
            // Builds the same layout the device program sends: three header bytes, six MAC bytes
            // parsed as hex, then text in code page 1251.
            return new byte[] { 218, 218, 1 }.Concat(mac.Split('-').Select(b => Convert.ToByte(b, 16)))
                .Concat(Encoding.GetEncoding(1251).GetBytes(text)).ToArray();
        }

        /// <summary>Sends replies, as if from a device at the given address, during the next search.</summary>
        void Answer(string from, params byte[][] replies)
        {
            // Waiting for the current search to end and a new one to begin, then pausing 300 ms,
            // places the replies inside the next full search.
            WaitFor(() => !Searching);
            WaitFor(() => Searching);
            Thread.Sleep(300);
            // Binding to the given address makes the datagrams come from that source, which the
            // list then shows as the device address.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
                foreach (byte[] reply in replies)
                    udp.Send(reply, reply.Length, new IPEndPoint(IPAddress.Parse("10.99.1.1"), 9999));
        }

        /// <summary>Drops outgoing UDP to port 9999, so that sending the probe is refused.</summary>
        static void BlockProbe()
        {
            Nft("add table inet pulsartest; add chain inet pulsartest out { type filter hook output priority 0; }; " +
                "add rule inet pulsartest out udp dport 9999 drop");
        }

        static void Nft(string commands)
        {
            // The commands are passed as one quoted argument so that nft splits them at the
            // semicolons itself. Waiting for exit puts the rule in place before the caller
            // continues.
            using (Process nft = Process.Start(new ProcessStartInfo("nft", "\"" + commands + "\"") { UseShellExecute = false, RedirectStandardError = true }))
                nft.WaitForExit();
        }
    }
}
