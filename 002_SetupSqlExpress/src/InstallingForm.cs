/*
 * Runs a silent SQL Server Express install and then sets up a database and login in the new
 * instance, all from a single timer tick. Loading the form starts a 500 ms timer. Its first tick
 * stops the timer, generates a random sa password and runs the installer, pumping messages until
 * the installer exits. It then connects with Windows authentication to create the database, add a
 * SQL login with db_owner rights and set that user's default schema. The outcome is shown in a
 * message box, and the application exits whether setup succeeded or failed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Management;

namespace SetupSqlExpress
{
    public class InstallingForm : Form
    {
        public FormHolder holder;
        /// <summary>
        /// Password for the SQL login created in timer1_Tick. It is read there instead of the
        /// generated sa password, and nothing in this form assigns it.
        /// </summary>
        public string SAPwd;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label CreateDBLabel;
        private System.Windows.Forms.Button button1;

        public InstallingForm()
        {
            InitializeComponent();
        }

        private void InstallingForm_Load(object sender, EventArgs e)
        {
            this.timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the setup run only once. Because the timer starts in the Load
            // handler, the form is already shown before this blocking work begins.
            this.timer1.Stop();
            // do all the setup
            string newsapwd = Guid.NewGuid().ToString("n") + "!!#%1";
            RunInstaller(newsapwd);

            // DoEvents lets the label repaint, since this handler otherwise holds the UI thread
            // until setup finishes.
            this.CreateDBLabel.Visible = true;
            Application.DoEvents();

            // Every connection below uses Windows authentication against the local named instance
            // the installer has just created.
            string integratedSecurity = "Integrated Security=True";

            try
            {
                // Any failure in creating the database is swallowed here. If the database then
                // does not exist, opening the next connection with that Initial Catalog fails and
                // the outer catch reports it.
                try
                {
                    using (SqlConnection sqlconn = new SqlConnection((@"Data Source=.\SMARTERTICKET;" + integratedSecurity)))
                    {
                        sqlconn.Open();
                        using (SqlCommand sqlcomm = new SqlCommand("create database SmarterTicket", sqlconn))
                        {
                            int sqlretval = sqlcomm.ExecuteNonQuery();
                            sqlretval++;
                        }
                        sqlconn.Close();
                    }
                }
                catch { }

                using (SqlConnection sqlconn = new SqlConnection((@"Data Source=.\SMARTERTICKET;" + integratedSecurity + ";Initial Catalog=SmarterTicket")))
                {
                    // The three stored procedures must run in this order: the server login must
                    // exist before it is mapped into the database, and the database user must
                    // exist before it joins db_owner.
                    sqlconn.Open();
                    // create the sql login
                    SqlCommand sqlcomm = new SqlCommand();
                    sqlcomm.Connection = sqlconn;
                    sqlcomm.CommandType = CommandType.StoredProcedure;
                    sqlcomm.CommandText = "sp_addlogin";
                    sqlcomm.Parameters.Add(new SqlParameter("@loginame", "SmarterTicketUser"));
                    sqlcomm.Parameters.Add(new SqlParameter("@passwd", SAPwd));
                    sqlcomm.Parameters.Add(new SqlParameter("@defdb", "SmarterTicket"));
                    int result = sqlcomm.ExecuteNonQuery();
                    result++;

                    // give the login access to the database
                    sqlcomm = new SqlCommand();
                    sqlcomm.Connection = sqlconn;
                    sqlcomm.CommandType = CommandType.StoredProcedure;
                    sqlcomm.CommandText = "sp_grantdbaccess";
                    sqlcomm.Parameters.Add(new SqlParameter("@loginame", "SmarterTicketUser"));
                    result = sqlcomm.ExecuteNonQuery();
                    result++;

                    // make the login a member of db_owner
                    sqlcomm = new SqlCommand();
                    sqlcomm.Connection = sqlconn;
                    sqlcomm.CommandType = CommandType.StoredProcedure;
                    sqlcomm.CommandText = "sp_addrolemember";
                    sqlcomm.Parameters.Add(new SqlParameter("@rolename", "db_owner"));
                    sqlcomm.Parameters.Add(new SqlParameter("@membername", "SmarterTicketUser"));
                    result = sqlcomm.ExecuteNonQuery();
                    result++;

                    // update the default schema for the user
                    sqlcomm = new SqlCommand();
                    sqlcomm.Connection = sqlconn;
                    sqlcomm.CommandType = CommandType.Text;
                    // Runs as plain text and changes the database user that sp_grantdbaccess
                    // created above.
                    sqlcomm.CommandText = "alter user [SmarterTicketUser] with DEFAULT_SCHEMA=[dbo]";
                    result = sqlcomm.ExecuteNonQuery();
                    result++;

                    sqlconn.Close();
                }

                this.CreateDBLabel.Visible = false;
                Application.DoEvents();
                MessageBox.Show("SQL Server Express Edition has been properly setup on this computer.\r\n\r\nFor information on attaching SmarterTicket to this database, please refer to the getting started help.");
            }
            catch (Exception ex)
            {
                // Shows the full exception, including its stack trace, in place of the success
                // message.
                MessageBox.Show(ex.ToString());
            }
            // Reached after both success and failure, so the wizard always ends here.
            Application.Exit();

        }

        /// <summary>
        /// Runs the downloaded installer silently as instance SMARTERTICKET and waits for it to end.
        /// </summary>
        public void RunInstaller(string newsapwd)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.WorkingDirectory = Application.StartupPath;
            p.StartInfo.FileName = Path.Combine(Application.StartupPath, "SQLExpr.exe");

            StringBuilder cmdlineparams = new StringBuilder();
            // AppendFormat treats braces as format items, so the password passed in must not
            // contain { or }. The GUID-based password from timer1_Tick contains neither.
            cmdlineparams.AppendFormat(" SECURITYMODE=SQL ");
            cmdlineparams.AppendFormat(" SAPWD=\"" + newsapwd + "\"");
            cmdlineparams.AppendFormat(" INSTANCENAME=SMARTERTICKET ");
            p.StartInfo.Arguments = string.Format("/qb ADDLOCAL=\"SQL_Engine,SQL_Data_Files,Client_Components\" {0}", cmdlineparams.ToString());
            p.StartInfo.UseShellExecute = false;

            p.Start();
            // Polls every 10 ms and pumps messages so the form keeps painting while the installer
            // runs. The method returns only after the process has exited.
            while (!p.HasExited)
            {
                System.Threading.Thread.Sleep(10);
                Application.DoEvents();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer's 500 ms interval sets how long the form is visible before setup starts. The
        /// Next button is created disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.CreateDBLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(267, 93);
            this.label1.TabIndex = 0;
            this.label1.Text = "SQL Server Express Edition is now being installed.  Please follow the prompts shown during the installation process. \r\n\r\nWhen the process is completed, this wizard will continue.";
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // CreateDBLabel
            // 
            this.CreateDBLabel.AutoSize = true;
            this.CreateDBLabel.Location = new System.Drawing.Point(12, 102);
            this.CreateDBLabel.Name = "CreateDBLabel";
            this.CreateDBLabel.Size = new System.Drawing.Size(190, 13);
            this.CreateDBLabel.TabIndex = 1;
            this.CreateDBLabel.Text = "Now creating database 'SmarterTicket'";
            this.CreateDBLabel.Visible = false;
            // 
            // button1
            // 
            this.button1.Enabled = false;
            this.button1.Location = new System.Drawing.Point(204, 151);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Next";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // InstallingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(291, 186);
            this.ControlBox = false;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.CreateDBLabel);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallingForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Database Setup";
            this.Load += new System.EventHandler(this.InstallingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
