/*
 * Shows the Windows edition, product key, activation channel and status, any firmware-embedded
 * key, and office license entries on three clickable cards. StartScan runs LoadWindowsInfo,
 * LoadOemInfo and LoadOfficeInfo in order on a background thread. Each loader returns a short
 * title and subtitle through out parameters and also writes the shared details and explanation
 * fields. Those fields are later read by the Details dialogs and by the copy-report button. The
 * isBusy flag links the two sides: it is set when a scan starts and cleared on the UI thread once
 * the labels are updated, and while it is set the cards open no dialogs and the copy button
 * copies nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using System.Reflection;

namespace ZalriRo
{
    public class LicenseViewerForm : Form
    {
        private AeroBoxButton cardWin, cardOem, cardOffice;
        private Label lblWinTitle, lblWinSub, lblOemTitle, lblOemSub, lblOffTitle, lblOffSub;
        private Button btnScan, btnCopy;
        private Label lblStatus;
        private Icon appIcon = null;
        private bool isBusy = false;

        /// <summary>
        /// Start as empty strings, so copying the report before the first scan finishes gives
        /// section headers with nothing under them instead of throwing on null.
        /// </summary>
        private string winDetails = "", winExplain = "";
        private string oemDetails = "", oemExplain = "";
        private string offDetails = "", offExplain = "";

        public LicenseViewerForm()
        {
            // Prefers logo.ico in the current working directory and otherwise uses the
            // executable's own icon. Any exception leaves appIcon null, so the form and its
            // dialogs keep the default icon.
            try { if (File.Exists("logo.ico")) appIcon = new Icon("logo.ico"); else appIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch {}

            Text = "IxdaLio - License & Key Viewer";
            ClientSize = new Size(534, 492); StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle; MaximizeBox = false; BackColor = Color.White;
            if (appIcon != null) Icon = appIcon;

            MenuStrip menuStrip = new MenuStrip(); menuStrip.BackColor = Color.White;
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            ToolStripMenuItem scanMenu = new ToolStripMenuItem("Scan Licenses"); scanMenu.Click += (s, e) => StartScan();
            ToolStripMenuItem exitMenu = new ToolStripMenuItem("Exit"); exitMenu.Click += (s, e) => Close();
            fileMenu.DropDownItems.Add(scanMenu); fileMenu.DropDownItems.Add(exitMenu);
            ToolStripMenuItem aboutMenu = new ToolStripMenuItem("About"); aboutMenu.Click += (s, e) => { using (AboutForm f = new AboutForm(appIcon)) f.ShowDialog(this); };
            menuStrip.Items.Add(fileMenu); menuStrip.Items.Add(aboutMenu);
            MainMenuStrip = menuStrip; Controls.Add(menuStrip);

            Panel topBorder = new Panel(); topBorder.BackColor = Color.FromArgb(160, 175, 195); topBorder.Location = new Point(0, 24); topBorder.Size = new Size(534, 2); Controls.Add(topBorder);
            Panel headerPanel = new Panel(); headerPanel.BackColor = Color.FromArgb(15, 45, 95); headerPanel.Location = new Point(0, 26); headerPanel.Size = new Size(534, 68); Controls.Add(headerPanel);
            Label lblBrand = new Label(); lblBrand.Text = "IXDALIO"; lblBrand.ForeColor = Color.White; lblBrand.Font = new Font("Segoe UI", 16F, FontStyle.Bold); lblBrand.Location = new Point(20, 10); lblBrand.AutoSize = true; headerPanel.Controls.Add(lblBrand);
            Label lblDesc = new Label(); lblDesc.Text = "Windows / Office License & Key Viewer (Free Edition)"; lblDesc.UseMnemonic = false; lblDesc.ForeColor = Color.FromArgb(200, 215, 240); lblDesc.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular); lblDesc.Location = new Point(22, 40); lblDesc.AutoSize = true; headerPanel.Controls.Add(lblDesc);

            Label lblCard = new Label(); lblCard.Text = "Detected Products (Click 'Details' for full info & backup guide):"; lblCard.UseMnemonic = false; lblCard.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold); lblCard.ForeColor = Color.FromArgb(30, 30, 30); lblCard.Location = new Point(24, 108); lblCard.AutoSize = true; Controls.Add(lblCard);

            // The three cards sit 90 pixels apart (y = 136, 226, 316), each 80 high. Each handler
            // reads its details field when the click happens, not when the card is built, so it
            // shows the latest scan result, and it does nothing while a scan is running. A dialog
            // shown with ShowDialog is only hidden when it closes, so each one is disposed here.
            cardWin = CreateCard(24, 136, out lblWinTitle, out lblWinSub, "Windows Operating System", "Scanning...", (s, e) => { if(!isBusy) using (DetailForm f = new DetailForm("Windows OS License", winDetails, winExplain, appIcon)) f.ShowDialog(this); }); Controls.Add(cardWin);
            cardOem = CreateCard(24, 226, out lblOemTitle, out lblOemSub, "BIOS / UEFI Embedded OEM Key", "Scanning...", (s, e) => { if(!isBusy) using (DetailForm f = new DetailForm("BIOS / UEFI OEM Key", oemDetails, oemExplain, appIcon)) f.ShowDialog(this); }); Controls.Add(cardOem);
            cardOffice = CreateCard(24, 316, out lblOffTitle, out lblOffSub, "Microsoft Office", "Scanning...", (s, e) => { if(!isBusy) using (DetailForm f = new DetailForm("Microsoft Office License", offDetails, offExplain, appIcon)) f.ShowDialog(this); }); Controls.Add(cardOffice);

            btnScan = new Button(); btnScan.Text = "Refresh Scan"; btnScan.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold); btnScan.UseVisualStyleBackColor = true; btnScan.Location = new Point(24, 412); btnScan.Size = new Size(235, 36); btnScan.Cursor = Cursors.Hand; btnScan.Click += (s, e) => StartScan(); Controls.Add(btnScan);
            // Builds the report from the three details fields at click time, so it reflects
            // whatever the most recent finished scan stored. While a scan runs the loaders are
            // rewriting those fields, so the button then does nothing, as the cards do.
            btnCopy = new Button(); btnCopy.Text = "Copy Full Report"; btnCopy.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold); btnCopy.UseVisualStyleBackColor = true; btnCopy.Location = new Point(275, 412); btnCopy.Size = new Size(235, 36); btnCopy.Cursor = Cursors.Hand; btnCopy.Click += (s, e) => { if (isBusy) return; string full = "[WINDOWS OS]\r\n" + winDetails + "\r\n\r\n[OEM BIOS KEY]\r\n" + oemDetails + "\r\n\r\n[MICROSOFT OFFICE]\r\n" + offDetails; Clipboard.SetText(full); MessageBox.Show("Full license report copied to clipboard!", "IxdaLio", MessageBoxButtons.OK, MessageBoxIcon.Information); }; Controls.Add(btnCopy);

            Panel footerSeparator = new Panel(); footerSeparator.BackColor = Color.FromArgb(160, 175, 195); footerSeparator.Location = new Point(24, 456); footerSeparator.Size = new Size(486, 2); Controls.Add(footerSeparator);
            // IsAdmin is evaluated twice, once for the text and once for the colour. Both calls
            // use the same current identity, so the message and its colour agree.
            lblStatus = new Label(); lblStatus.Text = IsAdmin() ? "Running as Administrator. Click 'Details' on any box." : "Tip: Run as Administrator for complete OEM/Office details."; lblStatus.Font = new Font("Segoe UI", 9F, FontStyle.Bold); lblStatus.ForeColor = IsAdmin() ? Color.FromArgb(40, 140, 60) : Color.FromArgb(180, 80, 0); lblStatus.Location = new Point(24, 466); lblStatus.AutoSize = true; Controls.Add(lblStatus);
            // Pressing Enter on the form triggers the copy-report button.
            AcceptButton = btnCopy;
            // The worker thread posts its results with Invoke, which needs the window handle, so
            // the handle is created now rather than when the form is first shown.
            CreateHandle();
            // The first scan starts from the constructor, so the cards show "Scanning..." until
            // the worker thread posts its results.
            StartScan();
        }

        /// <summary>
        /// The same onClick handler is attached to the card, both labels and the Details button, so
        /// a click anywhere on the card opens the same dialog. The labels are returned through out
        /// parameters so StartScan can rewrite their text later.
        /// </summary>
        private AeroBoxButton CreateCard(int x, int y, out Label lblTitle, out Label lblSub, string titleText, string subText, EventHandler onClick)
        {
            AeroBoxButton card = new AeroBoxButton();
            card.Location = new Point(x, y); card.Size = new Size(486, 80);
            lblTitle = new Label(); lblTitle.Text = titleText; lblTitle.Font = new Font("Segoe UI", 10F, FontStyle.Bold); lblTitle.ForeColor = Color.FromArgb(15, 45, 95); lblTitle.BackColor = Color.Transparent; lblTitle.Location = new Point(14, 10); lblTitle.Size = new Size(375, 22); lblTitle.Cursor = Cursors.Hand;
            lblSub = new Label(); lblSub.Text = subText; lblSub.Font = new Font("Segoe UI", 8.8F, FontStyle.Regular); lblSub.ForeColor = Color.FromArgb(45, 55, 70); lblSub.BackColor = Color.Transparent; lblSub.Location = new Point(14, 34); lblSub.Size = new Size(375, 36); lblSub.Cursor = Cursors.Hand;
            Button btnDet = new Button(); btnDet.Text = "Details"; btnDet.Font = new Font("Segoe UI", 8.5F, FontStyle.Bold); btnDet.UseVisualStyleBackColor = true; btnDet.Location = new Point(398, 23); btnDet.Size = new Size(72, 28); btnDet.Cursor = Cursors.Hand; btnDet.Click += onClick;
            card.Controls.Add(lblTitle); card.Controls.Add(lblSub); card.Controls.Add(btnDet);
            card.AttachEvents(lblTitle); card.AttachEvents(lblSub); card.Click += onClick; lblTitle.Click += onClick; lblSub.Click += onClick;
            return card;
        }

        private bool IsAdmin()
        {
            // Any failure while reading the current identity counts as not being an administrator,
            // so the status line falls back to the hint.
            try { WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent()); return principal.IsInRole(WindowsBuiltInRole.Administrator); } catch { return false; }
        }

        private void StartScan()
        {
            // The busy check and flag are set on the UI thread, so a second click while a scan
            // runs returns at once. The flag is cleared only inside the UI delegate below.
            if (isBusy) return; isBusy = true; btnScan.Enabled = false; btnScan.Text = "Scanning...";
            // The WMI queries and registry reads run on a background thread so the window stays
            // responsive. IsBackground stops this thread from keeping the process alive after the
            // form closes.
            new Thread(() =>
            {
                string wTitle, wSub; LoadWindowsInfo(out wTitle, out wSub);
                string oTitle, oSub; LoadOemInfo(out oTitle, out oSub);
                string offT, offS; LoadOfficeInfo(out offT, out offS);

                // If the form has already been disposed, the results are dropped, the label
                // updates are skipped and isBusy stays set. The same happens when the form closes
                // after this check, because Invoke then throws.
                if (!IsDisposed)
                {
                    MethodInvoker ui = delegate
                    {
                        lblWinTitle.Text = wTitle; lblWinSub.Text = wSub; lblOemTitle.Text = oTitle; lblOemSub.Text = oSub; lblOffTitle.Text = offT; lblOffSub.Text = offS;
                        btnScan.Enabled = true; btnScan.Text = "Refresh Scan"; isBusy = false;
                    };
                    // Invoke marshals the label and button updates back to the UI thread that owns
                    // those controls. It throws InvalidOperationException, or ObjectDisposedException
                    // which derives from it, once the handle is gone, and an exception left unhandled
                    // on this thread would end the whole process.
                    try { Invoke(ui); } catch (InvalidOperationException) { }
                }
            }) { IsBackground = true }.Start();
        }

        private void LoadWindowsInfo(out string shortTitle, out string shortSub)
        {
            // The defaults stay in place if the registry key is missing or a read throws. In that
            // case winDetails may end up empty.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(); shortTitle = "Windows OS"; shortSub = "Unknown";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (key != null)
                    {
                        string name = key.GetValue("ProductName") != null ? key.GetValue("ProductName").ToString() : "Windows";
                        string build = key.GetValue("CurrentBuild") != null ? key.GetValue("CurrentBuild").ToString() : "0";
                        int b = 0; int.TryParse(build, out b);
                        // Relabels the product name by build number. For example, ProductName
                        // "Windows 10 Pro" with CurrentBuild "22631" parses to 22631, which is at
                        // least 22000, so the title becomes "Windows 11 Pro". A build that fails
                        // to parse leaves b at 0, so no rename happens.
                        if (b >= 22000 && name.Contains("Windows 10")) name = name.Replace("Windows 10", "Windows 11");
                        shortTitle = name;
                        string productId = key.GetValue("ProductId") != null ? key.GetValue("ProductId").ToString() : "N/A";
                        string arch = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                        sb.AppendLine("Edition     : " + name + " (" + arch + ", Build " + build + ")");
                        sb.AppendLine("Product ID  : " + productId);
                        byte[] digitalProductId = key.GetValue("DigitalProductId") as byte[];
                        // A missing DigitalProductId value or one of the wrong type (so "as"
                        // yields null) reports "Not Found" instead of attempting to decode.
                        string fullKey = digitalProductId != null ? DecodeProductKey(digitalProductId) : "Not Found";
                        sb.AppendLine("Product Key : " + fullKey);
                    }
                }
            }
            catch { }
            string licenseType = "Unknown";
            try
            {
                // Only the first returned product whose Name contains "WINDOWS" is used, then the
                // loop breaks. The channel comes from Description, checked in order OEM, then
                // Retail, then Volume or KMS, so a description containing both "OEM" and "RETAIL"
                // reports OEM. If no entry matches, the subtitle stays "Unknown" and no Channel or
                // Status lines are added.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, Description, LicenseStatus, PartialProductKey FROM SoftwareLicensingProduct WHERE PartialProductKey IS NOT NULL")) { foreach (ManagementObject mo in searcher.Get()) { string productName = mo["Name"] != null ? mo["Name"].ToString() : ""; if (productName.ToUpper().Contains("WINDOWS")) { string desc = mo["Description"] != null ? mo["Description"].ToString() : ""; if (desc.ToUpper().Contains("OEM")) licenseType = "OEM"; else if (desc.ToUpper().Contains("RETAIL")) licenseType = "Retail"; else if (desc.ToUpper().Contains("VOLUME") || desc.ToUpper().Contains("KMS")) licenseType = "Volume / KMS"; int lStatus = mo["LicenseStatus"] != null ? Convert.ToInt32(mo["LicenseStatus"]) : 0; string sText = GetLicenseStatusText(lStatus); sb.AppendLine("Channel     : " + licenseType); sb.AppendLine("Status      : " + sText); shortSub = "Channel: " + licenseType + "  |  Status: " + sText; break; } } }
            }
            catch { }
            // TrimEnd removes the trailing line break left by the last AppendLine.
            winDetails = sb.ToString().TrimEnd();
            winExplain = "1. OEM License: Tied to your motherboard. After formatting, Windows activates automatically when online.\r\n2. Retail License: Linked to your Microsoft Account. Sign in with your account after formatting to reactivate.\r\n3. Volume / KMS: Used in organizations or by local activators; cannot be backed up for personal reuse.";
        }

        private void LoadOemInfo(out string shortTitle, out string shortSub)
        {
            shortTitle = "BIOS / UEFI Embedded OEM Key"; shortSub = "None / Not Embedded (Assembled or Retail PC)";
            // The "not embedded" texts are set before the query, so they remain if the query
            // throws or returns no non-empty key.
            oemDetails = "No OEM product key is embedded in the motherboard BIOS/UEFI.";
            oemExplain = "Branded laptops and desktops (HP, Dell, Lenovo, etc.) come with a factory Windows key stored inside the BIOS chip.\r\n\r\nIf a key is shown here, you do NOT need to write it down—Windows will automatically read it from the motherboard during a fresh installation.";
            try
            {
                // The key is trimmed, and the first non-empty value ends the loop. That full value
                // appears in both the subtitle and the details.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT OA3xOriginalProductKey FROM SoftwareLicensingService")) { foreach (ManagementObject mo in searcher.Get()) { string key = mo["OA3xOriginalProductKey"] != null ? mo["OA3xOriginalProductKey"].ToString().Trim() : ""; if (!string.IsNullOrEmpty(key)) { shortSub = "Key Found: " + key; oemDetails = "OEM BIOS Key: " + key + "\r\n\r\nThis key is permanently embedded in your motherboard firmware."; break; } } }
            }
            catch { }
        }

        private void LoadOfficeInfo(out string shortTitle, out string shortSub)
        {
            shortTitle = "Microsoft Office"; shortSub = "Not Detected";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(); int productCount = 0;
            // Both WMI classes are searched, each inside its own try. If one query fails, for
            // example because its class is absent, the other still runs, and matches from both are
            // added to one list.
            string[] tables = { "SoftwareLicensingProduct", "OfficeSoftwareProtectionProduct" };
            foreach (string table in tables)
            {
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, Description, LicenseStatus, PartialProductKey FROM " + table + " WHERE PartialProductKey IS NOT NULL"))
                    {
                        foreach (ManagementObject mo in searcher.Get())
                        {
                            string productName = mo["Name"] != null ? mo["Name"].ToString() : "";
                            if (productName.ToUpper().Contains("OFFICE"))
                            {
                                productCount++; string desc = mo["Description"] != null ? mo["Description"].ToString() : "";
                                string partialKey = mo["PartialProductKey"] != null ? mo["PartialProductKey"].ToString() : "N/A";
                                int lStatus = mo["LicenseStatus"] != null ? Convert.ToInt32(mo["LicenseStatus"]) : 0;
                                string channel = "Unknown";
                                if (desc.ToUpper().Contains("OEM")) channel = "OEM"; else if (desc.ToUpper().Contains("RETAIL")) channel = "Retail"; else if (desc.ToUpper().Contains("VOLUME") || desc.ToUpper().Contains("KMS")) channel = "Volume / KMS";
                                // Only the first matching product sets the card subtitle. Every
                                // match, including the first, is still written to the details
                                // text.
                                if (productCount == 1) { shortTitle = "Microsoft Office"; shortSub = productName + " (Channel: " + channel + ", Last 5: " + partialKey + ")"; }
                                // Each entry shows the stored partial key after four masked
                                // groups, followed by a dashed divider line.
                                sb.AppendLine("Product     : " + productName); sb.AppendLine("Channel     : " + channel); sb.AppendLine("Partial Key : XXXXX-XXXXX-XXXXX-XXXXX-" + partialKey); sb.AppendLine("Status      : " + GetLicenseStatusText(lStatus)); sb.AppendLine("--------------------------------------------------");
                            }
                        }
                    }
                } catch { }
            }
            // When nothing matched, a fixed message replaces the empty builder. A non-empty
            // builder is trimmed so the report does not end on a blank line.
            offDetails = productCount > 0 ? sb.ToString().TrimEnd() : "No activated Microsoft Office license detected.";
            offExplain = "Why only the last 5 characters are shown:\r\nFrom Office 2013 onwards (2016, 2019, 2021, 365), Microsoft does not store the full 25-digit product key in the Windows Registry for security reasons.\r\n\r\nHow to Reactivate After Formatting:\r\nRetail/Home & Student licenses are linked to your Microsoft Account (account.microsoft.com). Simply log in to reinstall and activate.";
        }

        private string GetLicenseStatusText(int status)
        {
            // Maps the numeric LicenseStatus read from WMI to text. Any value outside 0 to 6 is
            // shown with its number, such as "Unknown (7)". A missing status reaches this method
            // as 0 and reads as "Unlicensed".
            switch (status) { case 0: return "Unlicensed"; case 1: return "Licensed (Activated)"; case 2: return "OOB Grace"; case 3: return "OOT Grace"; case 4: return "Non-Genuine Grace"; case 5: return "Notification (Expired / Trial)"; case 6: return "Extended Grace"; default: return "Unknown (" + status + ")"; }
        }

        private string DecodeProductKey(byte[] digitalProductId)
        {
            // Index 66 is the highest byte read, so arrays shorter than 67 bytes return
            // "Unavailable". This method also changes the caller's array in place, at bytes 52
            // through 66.
            if (digitalProductId == null || digitalProductId.Length < 67) return "Unavailable";
            // Computes a flag from byte 66 and rewrites that byte before decoding. The flag later
            // decides whether an "N" is inserted into the key.
            bool isWin8n = ((digitalProductId[66] / 6) & 1) != 0; digitalProductId[66] = (byte)((digitalProductId[66] & 0xf7) | ((isWin8n ? 1 : 0) & 2) * 4);
            string key = ""; int keyOut = 0;
            // Each of the 25 outer passes extracts one character, from the last one backwards, by
            // prepending it to key.
            for (int i = 24; i >= 0; i--)
            {
                int current = 0;
                // Treats bytes 52 to 66 as one large number with byte 66 as the most significant.
                // It divides that number by 24 in place, one byte at a time, carrying the
                // remainder down. The final remainder of a pass picks the next character and is
                // also kept in keyOut.
                for (int j = 14; j >= 0; j--) { current *= 256; current = digitalProductId[j + 52] + current; digitalProductId[j + 52] = (byte)(current / 24); current %= 24; keyOut = current; }
                // The 24-character alphabet is indexed by the remainder, which is always between 0
                // and 23.
                key = "BCDFGHJKMPQRTVWXY2346789"[current] + key;
            }
            // keyOut holds the remainder from the final pass, which is the index of the key's
            // first character. The first character is dropped and an "N" is placed after keyOut
            // more characters, so the length stays 25. With keyOut 3, key "ABCDE…" becomes "BCD" +
            // "N" + "E…".
            if (isWin8n) { key = key.Substring(1, keyOut) + "N" + key.Substring(keyOut + 1); }
            // Each inserted dash shifts the rest of the key, so stepping by 6 places dashes at 5,
            // 11, 17 and 23. This turns 25 characters into five groups of five, 29 characters in
            // total.
            for (int i = 5; i < key.Length; i += 6) key = key.Insert(i, "-");
            return key;
        }

        /// <summary>
        /// Windows Forms and the clipboard call used for the report need a single-threaded
        /// apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main() { Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); Application.Run(new LicenseViewerForm()); }
    }

    /// <summary>
    /// The clickable card behind each product: a rounded box with a soft vertical gradient whose
    /// border turns navy while the pointer is over it and whose fill darkens while it is pressed.
    /// AttachEvents lets a child label share that state, so pointing at or pressing the label
    /// counts as pointing at or pressing the card.
    /// </summary>
    public class AeroBoxButton : Control
    {
        private bool hover, pressed;

        public AeroBoxButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White; Cursor = Cursors.Hand; AttachEvents(this);
        }

        public void AttachEvents(Control c)
        {
            c.MouseEnter += (s, e) => SetState(true, pressed);
            // Moving from the card onto one of its labels raises MouseLeave on the card, so the
            // pointer's position decides whether the card is still hovered.
            c.MouseLeave += (s, e) => SetState(ClientRectangle.Contains(PointToClient(Cursor.Position)), false);
            c.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) SetState(true, true); };
            c.MouseUp += (s, e) => SetState(hover, false);
        }

        private void SetState(bool isHover, bool isPressed) { if (hover == isHover && pressed == isPressed) return; hover = isHover; pressed = isPressed; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1); int d = 12;
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddArc(r.X, r.Y, d, d, 180, 90); path.AddArc(r.Right - d, r.Y, d, d, 270, 90); path.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90); path.AddArc(r.X, r.Bottom - d, d, d, 90, 90); path.CloseFigure();
                Color top = pressed ? Color.FromArgb(214, 226, 242) : hover ? Color.FromArgb(244, 248, 255) : Color.White;
                Color bottom = pressed ? Color.FromArgb(190, 208, 232) : hover ? Color.FromArgb(214, 228, 248) : Color.FromArgb(234, 239, 246);
                using (LinearGradientBrush brush = new LinearGradientBrush(r, top, bottom, LinearGradientMode.Vertical)) e.Graphics.FillPath(brush, path);
                using (Pen pen = new Pen(hover || pressed ? Color.FromArgb(15, 45, 95) : Color.FromArgb(160, 175, 195))) e.Graphics.DrawPath(pen, path);
            }
        }
    }

    /// <summary>
    /// One card's full details and its backup guide. The details sit in a read-only box with a
    /// fixed-width font, so their space-aligned columns line up and a key can be selected and
    /// copied.
    /// </summary>
    public class DetailForm : Form
    {
        public DetailForm(string title, string details, string explain, Icon icon)
        {
            Text = title; ClientSize = new Size(520, 400); StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false; BackColor = Color.White;
            if (icon != null) { Icon = icon; PictureBox pic = new PictureBox(); pic.Image = icon.ToBitmap(); pic.SizeMode = PictureBoxSizeMode.Zoom; pic.Location = new Point(472, 12); pic.Size = new Size(32, 32); Controls.Add(pic); }
            Label lblTitle = new Label(); lblTitle.Text = title; lblTitle.UseMnemonic = false; lblTitle.Font = new Font("Segoe UI", 12F, FontStyle.Bold); lblTitle.ForeColor = Color.FromArgb(15, 45, 95); lblTitle.Location = new Point(16, 16); lblTitle.AutoSize = true; Controls.Add(lblTitle);
            TextBox txtDetails = new TextBox(); txtDetails.Multiline = true; txtDetails.ReadOnly = true; txtDetails.WordWrap = false; txtDetails.ScrollBars = ScrollBars.Both; txtDetails.BackColor = Color.FromArgb(245, 248, 252); txtDetails.Font = new Font(FontFamily.GenericMonospace, 9F); txtDetails.Text = details; txtDetails.Location = new Point(16, 52); txtDetails.Size = new Size(488, 140); Controls.Add(txtDetails);
            Label lblGuide = new Label(); lblGuide.Text = "Backup Guide"; lblGuide.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold); lblGuide.ForeColor = Color.FromArgb(15, 45, 95); lblGuide.Location = new Point(16, 204); lblGuide.AutoSize = true; Controls.Add(lblGuide);
            TextBox txtExplain = new TextBox(); txtExplain.Multiline = true; txtExplain.ReadOnly = true; txtExplain.ScrollBars = ScrollBars.Vertical; txtExplain.BorderStyle = BorderStyle.None; txtExplain.BackColor = Color.White; txtExplain.Font = new Font("Segoe UI", 9F); txtExplain.Text = explain; txtExplain.Location = new Point(16, 228); txtExplain.Size = new Size(488, 112); Controls.Add(txtExplain);
            Panel separator = new Panel(); separator.BackColor = Color.FromArgb(160, 175, 195); separator.Location = new Point(16, 348); separator.Size = new Size(488, 2); Controls.Add(separator);
            Button btnClose = new Button(); btnClose.Text = "Close"; btnClose.Font = new Font("Segoe UI", 9F, FontStyle.Bold); btnClose.DialogResult = DialogResult.OK; btnClose.Location = new Point(412, 358); btnClose.Size = new Size(92, 30); Controls.Add(btnClose);
            // Focus starts on Close, so the details are not all selected when the dialog opens.
            AcceptButton = btnClose; CancelButton = btnClose; ActiveControl = btnClose;
        }
    }

    /// <summary>
    /// Names the product as the main window's header does and shows the version read from the
    /// executing assembly, so it always matches the build.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm(Icon icon)
        {
            Text = "About IxdaLio"; ClientSize = new Size(400, 190); StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false; BackColor = Color.White;
            Panel headerPanel = new Panel(); headerPanel.BackColor = Color.FromArgb(15, 45, 95); headerPanel.Location = new Point(0, 0); headerPanel.Size = new Size(400, 68); Controls.Add(headerPanel);
            if (icon != null) { Icon = icon; PictureBox pic = new PictureBox(); pic.Image = icon.ToBitmap(); pic.SizeMode = PictureBoxSizeMode.Zoom; pic.Location = new Point(352, 18); pic.Size = new Size(32, 32); headerPanel.Controls.Add(pic); }
            Label lblBrand = new Label(); lblBrand.Text = "IxdaLio"; lblBrand.ForeColor = Color.White; lblBrand.Font = new Font("Segoe UI", 16F, FontStyle.Bold); lblBrand.Location = new Point(20, 10); lblBrand.AutoSize = true; headerPanel.Controls.Add(lblBrand);
            Label lblDesc = new Label(); lblDesc.Text = "Windows / Office License & Key Viewer (Free Edition)"; lblDesc.UseMnemonic = false; lblDesc.ForeColor = Color.FromArgb(200, 215, 240); lblDesc.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular); lblDesc.Location = new Point(22, 40); lblDesc.AutoSize = true; headerPanel.Controls.Add(lblDesc);
            Label lblVersion = new Label(); lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version; lblVersion.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold); lblVersion.ForeColor = Color.FromArgb(30, 30, 30); lblVersion.Location = new Point(22, 88); lblVersion.AutoSize = true; Controls.Add(lblVersion);
            Panel separator = new Panel(); separator.BackColor = Color.FromArgb(160, 175, 195); separator.Location = new Point(20, 132); separator.Size = new Size(360, 2); Controls.Add(separator);
            Button btnOk = new Button(); btnOk.Text = "OK"; btnOk.Font = new Font("Segoe UI", 9F, FontStyle.Bold); btnOk.DialogResult = DialogResult.OK; btnOk.Location = new Point(292, 144); btnOk.Size = new Size(88, 30); Controls.Add(btnOk);
            AcceptButton = btnOk; CancelButton = btnOk;
        }
    }
}
