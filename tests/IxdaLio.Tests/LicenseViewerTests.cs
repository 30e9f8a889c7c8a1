/*
 * Exercises the license viewer window end to end against a fabricated machine. Each test class
 * derives from Machine, whose constructor resets one registry key and the WMI class files before
 * every test; OnForm then opens the form on an STA thread, waits for its scan by polling the
 * private isBusy field, and hands the form to the test body. Tests change the registry or WMI
 * files, call Rescan, and read private labels and detail strings through reflection. Parallel runs
 * are disabled because every test shares the same environment variables and folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalriRo.Tests
{
    /// <summary>
    /// Every test starts from the same made-up machine: a registry folder for Mono and a WMI
    /// folder for the stand-in, both in a temporary folder. Mono reads MONO_REGISTRY_PATH at the
    /// first registry access, so the static constructor sets it before any test runs.
    /// </summary>
    public abstract class Machine
    {
        /// <summary>
        /// Alphabet supplies the 24 digits that DigitalId uses for its base-24 value; Key is the
        /// path under LocalMachine that the constructor clears and Registry writes.
        /// </summary>
        const string Alphabet = "BCDFGHJKMPQRTVWXY2346789", Key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// A new GUID per process gives each run its own folder, so files left by an earlier run
        /// are never read.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "ixdalio-" + Guid.NewGuid().ToString("N"));

        static Machine()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Root, "wmi"));
        }

        protected Machine()
        {
            // Dropping the whole key removes values an earlier test changed; false keeps the call
            // from throwing on the first test, when the key does not exist yet.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            // ProductName says Windows 10, yet the tests expect "Windows 11 Pro" with build 22631
            // and "Windows 10 Pro" with 19045, so the shown title follows CurrentBuild.
            Registry("ProductName", "Windows 10 Pro"); Registry("CurrentBuild", "22631"); Registry("ProductId", "00330-80000-00000-AA123"); Registry("DigitalProductId", DigitalId("BXRT7-N4QKH-W9CJ3-DYM6P-2FGV8"));
            // Deleting the folder also drops class files a test removed or rewrote, so every test
            // starts from exactly these three classes.
            if (Directory.Exists(Path.Combine(Root, "wmi"))) Directory.Delete(Path.Combine(Root, "wmi"), true);
            // Two instances split by a blank line; the Windows product's partial key 2FGV8 matches
            // the last group of the key stored in DigitalProductId.
            Wmi("SoftwareLicensingProduct", "Name=Windows(R), Professional edition\nDescription=Windows(R) Operating System, OEM_DM channel\nLicenseStatus=1\nPartialProductKey=2FGV8\n\nName=Office 21, ProPlus2021R_Retail edition\nDescription=Office 21, RETAIL channel\nLicenseStatus=1\nPartialProductKey=W7TQ9");
            Wmi("OfficeSoftwareProtectionProduct", "Name=Office 15, ProPlusVL_KMS_Client edition\nDescription=Office 15, VOLUME_KMSCLIENT channel\nLicenseStatus=5\nPartialProductKey=X4R7K");
            // The spaces around the key are kept on purpose: the window is expected to show it
            // trimmed.
            Wmi("SoftwareLicensingService", "OA3xOriginalProductKey=  QMTR4-GHDB7-9VPXC-2KJW6-Y8F3T  ");
        }

        /// <summary>
        /// CreateSubKey opens or creates the key, so this works right after the constructor deleted
        /// it; a string is stored as text and a byte array as binary.
        /// </summary>
        protected static void Registry(string name, object value) { using (RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Key)) k.SetValue(name, value); }

        protected static void Wmi(string wmiClass, string instances)
        {
            string file = Path.Combine(Root, "wmi", wmiClass + ".txt"); Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Passing null deletes the class file, so a query for that class throws as an unknown
            // class would.
            if (instances == null) File.Delete(file); else File.WriteAllText(file, instances);
        }

        /// <summary>Stores a key as DigitalProductId does: base 24 in bytes 52 to 66, the "N" as bit 3 of byte 66.</summary>
        protected static byte[] DigitalId(string key)
        {
            // Example: in BXRT7N4QKH... the N sits at index 5, so it is removed and Alphabet[5],
            // H, is put in front. N is not one of the 24 digits, so its position has to be carried
            // this way.
            string raw = key.Replace("-", ""); int n = raw.IndexOf('N');
            if (n >= 0) raw = Alphabet[n] + raw.Remove(n, 1);
            // Twenty-five base-24 digits give a value below 24^25, about 2^114.6, so it fits in
            // the 15 bytes copied below.
            BigInteger v = 0; foreach (char c in raw) v = v * 24 + Alphabet.IndexOf(c);
            // ToByteArray is little-endian and may add a sign byte; Math.Min keeps the copy inside
            // bytes 52 to 66 of the 67-byte array.
            byte[] id = new byte[67], b = v.ToByteArray(); Array.Copy(b, 0, id, 52, Math.Min(b.Length, 15));
            // The value uses only bits up to 114, the low three bits of byte 66, so bit 3 is free
            // for the N flag.
            if (n >= 0) id[66] |= 8;
            return id;
        }

        /// <summary>Runs body on an STA thread against a shown window whose first scan has finished.</summary>
        protected static void OnForm(Action<LicenseViewerForm> body)
        {
            Exception error = null;
            // An exception on this thread would not reach xUnit, so it is stored and rethrown on
            // the calling thread after Join.
            Thread t = new Thread(() => { try { using (LicenseViewerForm f = new LicenseViewerForm()) { f.Show(); WaitForScan(f); body(f); } } catch (Exception e) { error = e; } });
            // WinForms windows and the clipboard need a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA); t.Start(); t.Join();
            if (error != null) throw new Exception(error.Message, error);
        }

        protected static void WaitForScan(LicenseViewerForm f)
        {
            // Waits at most about 10 seconds; DoEvents lets the form handle, on this thread, the
            // messages that finish its scan.
            for (int i = 0; i < 1000 && Field<bool>(f, "isBusy"); i++) { Application.DoEvents(); Thread.Sleep(10); }
            Assert.False(Field<bool>(f, "isBusy"));
        }

        protected static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        /// <summary>
        /// Clicking btnScan starts a scan the same way a user would; WaitForScan then blocks until
        /// it ends.
        /// </summary>
        protected static void Rescan(LicenseViewerForm f) { Field<Button>(f, "btnScan").PerformClick(); WaitForScan(f); }

        protected static string Text(LicenseViewerForm f, string label) { return Field<Label>(f, label).Text; }

        /// <summary>
        /// Strips carriage returns so expected strings can use \n alone.
        /// </summary>
        protected static string Details(LicenseViewerForm f, string field) { return Field<string>(f, field).Replace("\r", ""); }
    }

    public class WindowTests : Machine
    {
        /// <summary>
        /// Calling the protected OnClick raises Click on controls such as panels and labels that
        /// have no PerformClick.
        /// </summary>
        static void Click(Control c) { typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty }); }

        /// <summary>
        /// Searches top-level menu items and their direct drop-down items; First throws when no
        /// item has the text.
        /// </summary>
        static ToolStripMenuItem Menu(Form f, string text) { return f.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => new[] { m }.Concat(m.DropDownItems.OfType<ToolStripMenuItem>())).First(m => m.Text == text); }

        /// <summary>Does open and then closes the first window besides f that appears, returning its type and texts, or null when none does.</summary>
        static string Dialog(Form f, Action open)
        {
            string seen = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                // The timer ticks on this thread even while a modal dialog blocks open(), so it
                // can find the dialog; it stops before closing it, so only one window is recorded.
                timer.Tick += (s, e) => { Form d = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o != f && o.Visible); if (d == null) return; timer.Stop(); seen = d.GetType().Name + "|" + Texts(d); d.Close(); };
                timer.Start(); open();
                // Waits up to about 300 ms more for a window that open() shows without blocking.
                for (int i = 0; i < 30 && seen == null; i++) { Application.DoEvents(); Thread.Sleep(10); }
            }
            return seen;
        }

        /// <summary>
        /// Collects a control's text and then, recursively, every child's, all joined by "|".
        /// </summary>
        static string Texts(Control c) { return c.Text + "|" + string.Join("|", c.Controls.Cast<Control>().Select(Texts)); }

        [Fact]
        public void StartRunsTheFirstScan()
        {
            OnForm(f => { Assert.Equal("Windows 11 Pro", Text(f, "lblWinTitle")); Assert.Equal("Refresh Scan", Field<Button>(f, "btnScan").Text); });
        }

        [Fact]
        public void ScanRequestsAreIgnoredWhileOneRuns()
        {
            OnForm(f =>
            {
                Field<Button>(f, "btnScan").PerformClick();
                // This scan starts at once; the menu request below arrives while it is still busy.
                Assert.Equal("Scanning...", Field<Button>(f, "btnScan").Text);
                // The first scan reads its data and then waits for this thread to take its results.
                Thread.Sleep(500); Wmi("SoftwareLicensingService", "OA3xOriginalProductKey=BBBBB-CCCCC-DDDDD-FFFFF-GGGGG");
                // The second request is ignored, so after this scan ends the label still shows the
                // key read before the WMI file changed.
                Menu(f, "Scan Licenses").PerformClick(); WaitForScan(f); Thread.Sleep(300); Application.DoEvents();
                Assert.Equal("Key Found: QMTR4-GHDB7-9VPXC-2KJW6-Y8F3T", Text(f, "lblOemSub"));
                Menu(f, "Scan Licenses").PerformClick(); WaitForScan(f);
                Assert.Equal("Key Found: BBBBB-CCCCC-DDDDD-FFFFF-GGGGG", Text(f, "lblOemSub"));
            });
        }

        [Fact]
        public void CardsOpenTheirDetails()
        {
            OnForm(f =>
            {
                // Each entry names the card field, the prefix of its Details and Explain fields,
                // and the dialog title.
                foreach (string[] card in new[] { new[] { "cardWin", "win", "Windows OS License" }, new[] { "cardOem", "oem", "BIOS / UEFI OEM Key" }, new[] { "cardOffice", "off", "Microsoft Office License" } })
                {
                    Control box = Field<Control>(f, card[0]); string expected = "DetailForm|" + card[2] + "|";
                    // The card opens its details when clicked directly, through either of its
                    // first two child controls, or through its only button.
                    foreach (Action open in new Action[] { () => Click(box), () => Click(box.Controls[0]), () => Click(box.Controls[1]), () => box.Controls.OfType<Button>().Single().PerformClick() })
                    {
                        string seen = Dialog(f, open);
                        Assert.StartsWith(expected, seen); Assert.Contains(Field<string>(f, card[1] + "Details"), seen); Assert.Contains(Field<string>(f, card[1] + "Explain"), seen);
                    }
                }
                Assert.Contains("BXRT7-N4QKH-W9CJ3-DYM6P-2FGV8", Field<string>(f, "winDetails"));
                Field<Button>(f, "btnScan").PerformClick();
                // While the scan just started is running, clicking a card opens no window.
                Assert.Null(Dialog(f, () => Click(Field<Control>(f, "cardWin"))));
            });
        }

        [Fact]
        public void EnterCopiesTheReport()
        {
            OnForm(f =>
            {
                // ProcessDialogKey is protected, so Enter is fed in through reflection.
                MethodInfo dialogKey = typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance);
                // Mono draws the message box's text itself, so its caption is what can be read back.
                Assert.Contains("|IxdaLio|", Dialog(f, () => dialogKey.Invoke(f, new object[] { Keys.Enter })));
                // Sections appear in the order Windows, OEM, Office, separated by a blank line.
                string report = "[WINDOWS OS]\n" + Field<string>(f, "winDetails") + "\n\n[OEM BIOS KEY]\n" + Field<string>(f, "oemDetails") + "\n\n[MICROSOFT OFFICE]\n" + Field<string>(f, "offDetails");
                Assert.Equal(report.Replace("\r", ""), Clipboard.GetText().Replace("\r", ""));
            });
        }

        [Fact]
        public void AboutAndExit()
        {
            OnForm(f =>
            {
                string about = Dialog(f, () => Menu(f, "About").PerformClick());
                // The About window shows the assembly version of the form's program.
                Assert.StartsWith("AboutForm|", about); Assert.Contains("IxdaLio", about); Assert.Contains("Version " + typeof(LicenseViewerForm).Assembly.GetName().Version, about);
                Menu(f, "Exit").PerformClick();
                Assert.True(f.IsDisposed);
            });
        }
    }

    public class ScanTests : Machine
    {
        [Fact]
        public void WindowsScanReadsEditionIdAndKey()
        {
            OnForm(f =>
            {
                Assert.Equal("Windows 11 Pro", Text(f, "lblWinTitle"));
                // Product ID comes straight from the registry value; the key is rebuilt from
                // DigitalProductId.
                Assert.Contains("Product ID  : 00330-80000-00000-AA123\nProduct Key : BXRT7-N4QKH-W9CJ3-DYM6P-2FGV8\n", Details(f, "winDetails"));
                Registry("CurrentBuild", "19045"); Registry("DigitalProductId", DigitalId("BCDFG-HJKMP-QRTVW-XY234-6789B")); Rescan(f);
                Assert.Equal("Windows 10 Pro", Text(f, "lblWinTitle"));
                Assert.Contains("Product Key : BCDFG-HJKMP-QRTVW-XY234-6789B\n", Details(f, "winDetails"));
                // A 66-byte value, one byte shorter than DigitalId writes, is expected to give no
                // key.
                Registry("DigitalProductId", new byte[66]); Rescan(f);
                Assert.Contains("Product Key : Unavailable\n", Details(f, "winDetails"));
            });
        }

        [Theory]
        [InlineData("OEM_DM RETAIL channel", "1", "Channel: OEM  |  Status: Licensed (Activated)")]
        [InlineData("RETAIL VOLUME channel", "0", "Channel: Retail  |  Status: Unlicensed")]
        [InlineData("VOLUME_KMSCLIENT channel", "9", "Channel: Volume / KMS  |  Status: Unknown (9)")]
        public void WindowsScanTakesTheFirstWindowsProductWithAKey(string description, string status, string expected)
        {
            // The Education product has no partial key and Office is not a Windows product, so
            // Professional is expected ahead of Home. The rows show OEM winning over Retail and
            // Retail over Volume when a description holds several channel words.
            Wmi("SoftwareLicensingProduct", "Name=Windows(R), Education edition\nDescription=OEM channel\nLicenseStatus=1\n\nName=Office 21\nDescription=OEM channel\nLicenseStatus=1\nPartialProductKey=W7TQ9\n\n" +
                "Name=Windows(R), Professional edition\nDescription=" + description + "\nLicenseStatus=" + status + "\nPartialProductKey=2FGV8\n\nName=Windows(R), Home edition\nDescription=OEM channel\nLicenseStatus=1\nPartialProductKey=3QX7K");
            OnForm(f => Assert.Equal(expected, Text(f, "lblWinSub")));
        }

        [Fact]
        public void OemScanFindsTheFirmwareKeyOrNone()
        {
            OnForm(f =>
            {
                Assert.StartsWith("OEM BIOS Key: QMTR4-GHDB7-9VPXC-2KJW6-Y8F3T\n", Details(f, "oemDetails"));
                // A blank key and a missing property are both expected to read as no embedded key.
                foreach (string service in new[] { "OA3xOriginalProductKey=   ", "Version=10.0.22631" })
                {
                    Wmi("SoftwareLicensingService", service); Rescan(f);
                    Assert.Equal("None / Not Embedded (Assembled or Retail PC)", Text(f, "lblOemSub"));
                    Assert.Equal("No OEM product key is embedded in the motherboard BIOS/UEFI.", Details(f, "oemDetails"));
                }
            });
        }

        [Fact]
        public void OfficeScanListsBothClasses()
        {
            OnForm(f =>
            {
                // The retail product from SoftwareLicensingProduct is listed first, and the
                // summary label shows that first product.
                Assert.Equal("Office 21, ProPlus2021R_Retail edition (Channel: Retail, Last 5: W7TQ9)", Text(f, "lblOffSub"));
                Assert.Equal("Product     : Office 21, ProPlus2021R_Retail edition\nChannel     : Retail\nPartial Key : XXXXX-XXXXX-XXXXX-XXXXX-W7TQ9\nStatus      : Licensed (Activated)\n" + new string('-', 50) +
                    "\nProduct     : Office 15, ProPlusVL_KMS_Client edition\nChannel     : Volume / KMS\nPartial Key : XXXXX-XXXXX-XXXXX-XXXXX-X4R7K\nStatus      : Notification (Expired / Trial)\n" + new string('-', 50), Details(f, "offDetails"));
                // With the first class gone its query throws, and the second class is still read.
                Wmi("SoftwareLicensingProduct", null); Rescan(f);
                Assert.StartsWith("Office 15, ProPlusVL_KMS_Client edition (Channel: Volume / KMS", Text(f, "lblOffSub"));
                // With both classes gone no Office product remains.
                Wmi("OfficeSoftwareProtectionProduct", null); Rescan(f);
                Assert.Equal("Not Detected", Text(f, "lblOffSub"));
                Assert.Equal("No activated Microsoft Office license detected.", Details(f, "offDetails"));
            });
        }
    }
}
