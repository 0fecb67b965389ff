/*
 * Runs a startup update: it downloads a manifest package, replaces the executable through a helper
 * program when the packaged copy differs, and otherwise downloads each listed data file whose
 * local copy is missing or out of date. All downloads share one asynchronous WebClient.
 * str_Data_Name tells the completion handler whether a result is the manifest or a data file.
 * timer1 scans the entries: fun_Read starts at most one download, and the completion handler
 * re-enables timer1 to go on. Once the scan finds no entry left to process, the form hides, calls
 * Class1.fun and closes.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace Substation_Simulator
{
    public partial class frm_Update : Form
    {
        public frm_Update()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Ends the whole process with the current exit code, not just this form.
        /// </summary>
        private void but_Cancel_Click(object sender, EventArgs e)
        {
            try
            {
                Application.ExitThread();
                System.Environment.Exit(Environment.ExitCode);
            }
            catch { }
        }

        /// <summary>
        /// One client serves every download; a new request is only started after the previous one
        /// has completed.
        /// </summary>
        System.Net.WebClient wc = new System.Net.WebClient();
        /// <summary>
        /// Folder of the running executable with a trailing backslash; every file read or written
        /// here is relative to it, so Load must set it before any download finishes.
        /// </summary>
        string file_Location;
        /// <summary>
        /// Data-file entries from the manifest, in order; a slot is set to "" once its download
        /// starts, so later scans skip it.
        /// </summary>
        string[] strData = new string[100];
        /// <summary>
        /// Handlers are attached before DownloadDataAsync so no progress or completion event is
        /// missed; the completion handler carries the flow on from here.
        /// </summary>
        private void frm_Update_Load(object sender, EventArgs e)
        {
            file_Location = Directory.GetParent(Application.ExecutablePath) + @"\";

            wc = new System.Net.WebClient();
            wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
            wc.DownloadDataCompleted += new System.Net.DownloadDataCompletedEventHandler(wc_DownloadDataCompleted);
            wc.DownloadDataAsync(new System.Uri("http://updates.example/download/" + "Data0" + ".EBE"));
        }

        /// <summary>
        /// "Data0" marks the manifest download; any other value is the data file being fetched.
        /// </summary>
        string str_Data_Name = "Data0";
        /// <summary>
        /// Seconds since midnight when the form object was created; timer2 measures elapsed time
        /// from here.
        /// </summary>
        int h1 = DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second;
        private void timer2_Tick(object sender, EventArgs e)
        {
            int h2 = DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second;
            // Adding a day before the modulo handles midnight: started at 86398, now 3, gives (3 -
            // 86398 + 86400) % 86400 = 5, shown as " 0:0:5".
            int h = (h2 - h1 + 86400) % 86400;
            lblTimer.Text = string.Format(" {0}:{1}:{2}", h / 3600, (h % 3600) / 60, h % 60);
            // Every fifth second, if the status still shows one of the two starting texts, it is
            // replaced with a third text.
            if (h > 0)
                if (h % 5 == 0 && (lbl_State.Text == "برقراری ارتباط با سرور" || lbl_State.Text == "تلاش مجدد"))
                    lbl_State.Text = "اتصال اینترنت برقرار نیست";
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopped so no tick runs while a download is pending; wc_DownloadDataCompleted
            // restarts it.
            timer1.Enabled = false;
            int i;
            // choose data and update
            for (i = 0; i < strData.Length; i++)
            {
                // Empty or null slots are skipped; a true result means a download was started, so
                // the scan stops until it completes.
                if ((strData[i] ?? "").Length > 0)
                    if (fun_Read(strData[i], i)) break;
            }
            // The loop ran to the end without a break, so no download is pending.
            if (i == strData.Length)
            {
                this.Hide();
                Substation_Simulator.Class1.fun();

                Close();
                return;
            }
        }
        /// <summary>
        /// Returns false when the local file already matches the entry, true after starting a
        /// download for it.
        /// </summary>
        private bool fun_Read(string name, int index)
        {
            // Overflowing Maximum throws, which is ignored.
            try { progressBar2.Value += 1; }
            catch { }
            int i1;
            byte[] db = new byte[512];
            byte[] d = new byte[9];
            int j = 0;

            int bLength;
            // Finds the number in an entry such as "Data3_V1234.EBE": i1 = 3, local file
            // "Data3.EBE", time = 1234.
            for (i1 = 1; i1 < 999; i1++)
            {
                if (name.StartsWith("Data" + i1 + "_V")) break;
            }
            string dataName = "Data" + i1 + ".EBE";
            long time = long.Parse(name.Replace("Data" + i1 + "_V", "").Replace(".EBE", ""));
            // A missing local file is downloaded straight away.
            if (!System.IO.File.Exists(file_Location + dataName))
            {
                wc.DownloadDataAsync(new System.Uri("http://updates.example/download/" + name));
                str_Data_Name = dataName;
                lbl_State.Text = "دانلود " + dataName;
                strData[index] = "";
                return true;
            }
            try
            {
                byte[] buffer = System.IO.File.ReadAllBytes(file_Location + dataName);
                bLength = buffer.Length;
                // Each 512-byte block carries 250 payload bytes: a 1024-byte file gives count 2
                // and 500 output bytes.
                int count = (bLength - 1) / 512;
                count++;
                byte[] bRealData = new byte[count * 250];
                int B;
                for (i1 = 0; i1 < count; i1++)
                {
                    for (j = 0; j < 512; j++)
                    {
                        db[j] = buffer[i1 * 512 + j];
                    }
                    // The last nine bytes hold the block's index as three bytes, each offset by
                    // two other trailer bytes.
                    for (j = 0; j < 9; j++) d[j] = db[j + 503];
                    d[0] = (byte)((512 + d[0] - d[3] - d[8]) % 256);
                    d[1] = (byte)((512 + d[1] - d[4] - d[7]) % 256);
                    d[2] = (byte)((512 + d[2] - d[5] - d[6]) % 256);
                    // The payload pairs start at byte 3 when byte 0 is even, otherwise at byte 2.
                    if (db[0] % 2 == 0)
                        B = 3;
                    else
                        B = 2;
                    for (j = B; j < 500 + B; j += 2)
                    {
                        // Each pair gives a position within the block as the first byte minus the
                        // second, and the second byte as the value: pair (10, 4) stores 4 at
                        // offset 6.
                        bRealData[(d[2] * 256 * 256 + d[1] * 256 + d[0]) * 250 + (256 + db[j] - db[j + 1]) % 256] = db[j + 1];
                    }
                }
                B = 4;
                int B2;
                // Skips the section at offset 4 using its little-endian length; the rest is read
                // as text that must contain the file name.
                B2 = bRealData[B + 3] * 256 * 256 * 256 + bRealData[B + 2] * 256 * 256 + bRealData[B + 1] * 256 + bRealData[B];
                B = B + B2 + 4;
                string storedName = System.Text.Encoding.Default.GetString(bRealData, B, bRealData.Length - B);
                B = bRealData[3] * 256 * 256 * 256 + bRealData[2] * 256 * 256 + bRealData[1] * 256 + bRealData[0];
                // The first four bytes hold the stamp; a matching stamp and name mean the file is
                // current.
                if (B == time && storedName.Contains(dataName)) return false;
            }
            catch
            {
            }
            // A stale file, or any exception while reading it, leads to a fresh download.
            wc.DownloadDataAsync(new System.Uri("http://updates.example/download/" + name));
            str_Data_Name = dataName;
            lbl_State.Text = "دانلود " + dataName;
            strData[index] = "";
            return true;
        }

        /// <summary>
        /// تغییرات فایل ها برای بروز رسانی
        /// </summary>
        private void wc_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Drives the percentage label and bar; the status text changes only while the manifest
            // is loading.
            lblDarsad.Text = e.ProgressPercentage + "%";
            progressBar1.Value = e.ProgressPercentage;
            if (str_Data_Name == "Data0")
                lbl_State.Text = "چک کردن بروز رسانی";
        }
        /// <summary>
        /// Handles both the manifest and data-file downloads, telling them apart by str_Data_Name.
        /// </summary>
        private void wc_DownloadDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            int i = 0;
            // Reading Result throws when the download failed or was cancelled, leaving i at 0.
            try { if (e.Result != null) i = 1; }
            catch { }

            // A data file is saved only if it arrived; either way the scan resumes.
            if (str_Data_Name != "Data0")
            {
                if (i == 1) File.WriteAllBytes(file_Location + str_Data_Name, e.Result);
                timer1.Enabled = true;
                return;


            }
            if (i == 1)
            {

                // Decodes the manifest with the same block scheme fun_Read uses.
                byte[] buffer = e.Result;
                byte[] db = new byte[512];
                byte[] d = new byte[9];
                int j = 0;

                int bLength = buffer.Length;
                int count = (bLength - 1) / 512;
                count++;

                byte[] bRealData = new byte[count * 250];
                int i1, i2;
                for (i1 = 0; i1 < count; i1++)
                {
                    for (j = 0; j < 512; j++)
                    {
                        db[j] = buffer[i1 * 512 + j];
                    }
                    for (j = 0; j < 9; j++) d[j] = db[j + 503];
                    d[0] = (byte)((512 + d[0] - d[3] - d[8]) % 256);
                    d[1] = (byte)((512 + d[1] - d[4] - d[7]) % 256);
                    d[2] = (byte)((512 + d[2] - d[5] - d[6]) % 256);
                    if (db[0] % 2 == 0)
                        i2 = 3;
                    else
                        i2 = 2;
                    for (j = i2; j < 500 + i2; j += 2)
                    {
                        bRealData[(d[2] * 256 * 256 + d[1] * 256 + d[0]) * 250 + (256 + db[j] - db[j + 1]) % 256] = db[j + 1];
                    }
                }
                // Sections follow one another, each a 4-byte little-endian length and its bytes:
                // executable, helper, config, two more, then the entry list.
                int B = bRealData[3] * 256 * 256 * 256 + bRealData[2] * 256 * 256 + bRealData[1] * 256 + bRealData[0];
                byte[] installedExe = System.IO.File.ReadAllBytes(file_Location + "Substation Simulator.exe");
                byte[] exeData = new byte[B];
                for (j = 4; j < B + 4; j++)
                {
                    exeData[j - 4] = bRealData[j];
                }
                i1 = j;
                int B1, B2;

                B2 = bRealData[i1 + 3] * 256 * 256 * 256 + bRealData[i1 + 2] * 256 * 256 + bRealData[i1 + 1] * 256 + bRealData[i1];
                byte[] upData = new byte[B2];
                for (j = i1 + 4; j < i1 + B2 + 4; j++)
                {
                    upData[j - i1 - 4] = bRealData[j];
                }
                // The helper and config are written only when no copy exists yet.
                if (!System.IO.File.Exists(file_Location + "up.exe"))
                    System.IO.File.WriteAllBytes(file_Location + "up.exe", upData);
                i1 = j;

                B2 = bRealData[i1 + 3] * 256 * 256 * 256 + bRealData[i1 + 2] * 256 * 256 + bRealData[i1 + 1] * 256 + bRealData[i1];
                byte[] config = new byte[B2];
                for (j = i1 + 4; j < i1 + B2 + 4; j++)
                {
                    config[j - i1 - 4] = bRealData[j];
                }
                if (!System.IO.File.Exists(file_Location + "Substation Simulator.exe.config"))
                    System.IO.File.WriteAllBytes(file_Location + "Substation Simulator.exe.config", config);
                B = bRealData[3] * 256 * 256 * 256 + bRealData[2] * 256 * 256 + bRealData[1] * 256 + bRealData[0];
                // Any differing byte, or an installed file that is too short, triggers the
                // replacement and exit.
                for (j = 4; j < B + 4; j++)
                {
                    if (j - 4 >= installedExe.Length || installedExe[j - 4] != bRealData[j])
                    {
                        System.IO.File.WriteAllBytes(file_Location + "Substation Simulator1.exe", exeData);
                        System.Diagnostics.Process.Start(file_Location + @"\up.exe");
                        Application.ExitThread();
                        System.Environment.Exit(Environment.ExitCode);
                    }
                }
                // With no mismatch j is back at B + 4, so the helper and config sections are
                // skipped again, then two more.
                i1 = j;

                B1 = bRealData[i1 + 3] * 256 * 256 * 256 + bRealData[i1 + 2] * 256 * 256 + bRealData[i1 + 1] * 256 + bRealData[i1];
                i1 = j + B1 + 4;

                B1 = bRealData[i1 + 3] * 256 * 256 * 256 + bRealData[i1 + 2] * 256 * 256 + bRealData[i1 + 1] * 256 + bRealData[i1];
                i1 = i1 + B1 + 4;

                B2 = bRealData[i1 + 3] * 256 * 256 * 256 + bRealData[i1 + 2] * 256 * 256 + bRealData[i1 + 1] * 256 + bRealData[i1];
                byte[] dataListBytes = new byte[B2];
                for (j = i1 + 4; j < i1 + B2 + 4; j++)
                {
                    dataListBytes[j - i1 - 4] = bRealData[j];
                }
                string dataList = System.Text.Encoding.Default.GetString(dataListBytes);
                string entry = "";
                i1 = 0;
                // Splits on "*#*": "Data1_V5.EBE*#*" yields "Data1_V5.EBE"; trailing text without
                // a separator, or within three characters of the end, is dropped.
                while (dataList.Length > 3)
                {
                    entry += dataList.Substring(0, 1);
                    dataList = dataList.Substring(1);
                    if (dataList.Substring(0, 3) == "*#*")
                    {
                        strData[i1++] = entry;
                        entry = "";
                        dataList = dataList.Substring(3);
                        // One more progress step per entry, matching fun_Read's increments.
                        progressBar2.Maximum += 1;
                    }
                }
                // Begins scanning the entries half a second later.
                timer1.Enabled = true;
            }
        }
    }
}
