/*
 * Downloads the database installer into the application's startup folder on a background thread
 * while this dialog shows progress, then hands control to the next setup form. StartDownloading
 * runs DoDownload on a worker thread and enables a timer. The two threads share the public fields
 * downloadprogress, downloadsize, done and lastException, plus the cancelled flag. timer1_Tick
 * polls those fields on the UI thread and updates the bar and text. When done is set, it passes
 * the sa password to holder.installingForm and shows that form; cancelling, or an error the timer
 * sees, returns to holder.saPasswordForm instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace SetupSqlExpress
{
    public class DownloadForm : Form
    {
        /// <summary>
        /// Must be assigned before the download completes or Cancel is clicked, because both paths
        /// dereference it.
        /// </summary>
        public FormHolder holder;

        /// <summary>
        /// Byte counts written by the worker thread and read by the timer; downloadsize stays 0
        /// until the response arrives, which the timer shows as an empty progress text.
        /// </summary>
        public long downloadprogress = 0;
        public long downloadsize = 0;
        public Exception lastException;
        public bool done = false;
        /// <summary>
        /// Volatile because the UI thread sets it and the worker thread reads it once per chunk.
        /// </summary>
        private volatile bool cancelled = false;
        public string downloadurl = "https://www.vendor.example/downloads/installerfiles/sqlexpress/sqlexpr.exe";

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ProgressText = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.CancelBtn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.ProgressText);
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Location = new System.Drawing.Point(12, 68);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(267, 69);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Download Progress";
            this.groupBox1.Visible = false;
            // 
            // ProgressText
            // 
            this.ProgressText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressText.Location = new System.Drawing.Point(57, 42);
            this.ProgressText.Name = "ProgressText";
            this.ProgressText.Size = new System.Drawing.Size(204, 13);
            this.ProgressText.TabIndex = 2;
            this.ProgressText.Text = "0 / 55,000 KB";
            this.ProgressText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(6, 19);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(255, 20);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 1;
            this.progressBar1.Value = 50;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(204, 158);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 4;
            this.CancelBtn.Text = "&Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(267, 45);
            this.label2.TabIndex = 5;
            this.label2.Text = "Please wait while SQL Server Express Edition is downloaded to your computer.  If you cancel this process, the database setup will not be completed.";
            // 
            // DownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(291, 193);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Database Setup";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label ProgressText;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Label label2;
        public DownloadForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the shared state before the worker starts, so the timer does not act on a
        /// previous run's done flag or error.
        /// </summary>
        public void StartDownloading()
        {
            done = false;
            cancelled = false;
            lastException = null;
            this.progressBar1.Value = 0;
            this.groupBox1.Visible = true;
            System.Threading.Thread downloadthread = new System.Threading.Thread(new System.Threading.ThreadStart(DoDownload));
            // A background thread does not keep the process alive if the application exits
            // mid-download.
            downloadthread.IsBackground = true;
            downloadthread.Name = "DownloadThread";
            downloadthread.Start();

            this.timer1.Enabled = true;
        }

        protected void DoDownload()
        {
            downloadprogress = 0;

            // Data goes to a uniquely named temp file that is renamed only after the last byte is
            // written, so SQLExpr.exe only ever appears as a complete download.
            string temppath = Path.Combine(Application.StartupPath, Guid.NewGuid().ToString("n") + ".tmp");
            string targetpath = Path.Combine(Application.StartupPath, "SQLExpr.exe");

            // An existing file counts as already downloaded: progress and size both take its
            // length, so the timer shows a full bar and moves on.
            if (File.Exists(targetpath))
            {
                this.done = true;
                this.downloadprogress = new FileInfo(targetpath).Length;
                this.downloadsize = this.downloadprogress;
                return;
            }

            System.IO.Stream instream = null;
            WebResponse webresponse = null;
            FileStream destinationfile = null;
            BinaryWriter bw = null;

            try
            {
                destinationfile = new FileStream(temppath, FileMode.Create);
                bw = new BinaryWriter(destinationfile);

                WebRequest wreq = WebRequest.Create(downloadurl);

                webresponse = wreq.GetResponse();
                this.downloadsize = webresponse.ContentLength;
                instream = webresponse.GetResponseStream();

                while (true)
                {
                    // Checked once per 10,240-byte chunk; the exception lands in the catch below,
                    // which deletes the temp file.
                    if (this.cancelled)
                        throw new OperationCanceledException();
                    byte[] reader = new byte[10240];
                    int count = instream.Read(reader, 0, reader.Length);
                    if (count == 0)
                        break;
                    bw.Write(reader, 0, count);
                    this.downloadprogress += count;
                }

                // The writer and file must be closed before File.Move; nulling them stops the
                // catch from closing them again if the move fails.
                bw.Flush();
                bw.Close();
                bw = null;
                destinationfile.Close();
                destinationfile = null;

                File.Move(temppath, targetpath);
                this.done = true;
            }
            catch (Exception ioe)
            {
                if (bw != null) bw.Close();
                if (destinationfile != null) destinationfile.Close();
                try
                {
                    File.Delete(temppath);
                }
                catch { }
                // Any failure, including cancellation, is stored here for the timer to report.
                this.lastException = ioe;
            }
            finally
            {
                if (instream != null) instream.Close();
                if (webresponse != null) webresponse.Close();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (this.lastException != null)
            {
                MessageBox.Show("There was a problem downloading.  The error was:\r\n\r\n" + lastException.ToString());
                this.timer1.Enabled = false;
                this.CancelBtn_Click(this, null);
            }

            if (this.downloadsize == 0)
            {
                this.progressBar1.Value = 0;
                this.ProgressText.Text = "";
            }
            else
            {
                this.progressBar1.Maximum = (int)(this.downloadsize);
                this.progressBar1.Value = (int)(this.downloadprogress);
                // Progress is rounded and size rounded up, e.g. 1,000,000 of 56,320,000 bytes
                // shows as 977 / 55,000 KB.
                this.ProgressText.Text = string.Format("{0:N0} / {1:N0} KB",
                    Math.Round((double)this.downloadprogress / 1024.0, 0),
                    Math.Ceiling((double)this.downloadsize / 1024.0));
            }
            if (this.done)
            {
                this.Refresh();
                // Lets the full bar render before the form switch; the sleep blocks the UI thread
                // for 700 ms.
                System.Threading.Thread.Sleep(700);
                this.timer1.Enabled = false;
                holder.installingForm.SAPwd = holder.saPasswordForm.sapwd;
                holder.installingForm.Show();
                this.Visible = false;
            }
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.timer1.Enabled = false;
            // The worker sees this at its next chunk and aborts; the timer is already off, so the
            // resulting exception is never shown.
            this.cancelled = true;
            holder.saPasswordForm.Show();
            this.Visible = false;
        }

    }
}
