/*
 * Runs a one-time installation health check when the page loads and renders the outcome as a
 * nested HTML list in the Results label. Page_Load works through fixed sections in order: runtime
 * and component versions, the process account, folder and file permissions, outbound web access,
 * the database, activation and chart generation. Each test sits in its own try/catch, so a failure
 * prints FAIL or SKIPPED and the next test still runs. The local flag bDatabaseConnected is set
 * only by a successful connect query, and it decides whether the integrity and license sections
 * run at all. CheckWrite, GetDbStatus and TryConnectQuery are helpers that Page_Load calls along
 * the way.
 */
namespace EvbeDex.SmarterTicket.About
{
	using System;
	using System.Reflection;
	using System.Web;
	using System.IO;
	using System.Drawing;
	using EvbeDex.SmarterTicket.Data;
	using EvbeDex.SmarterTicket.HelperClasses;
	using EvbeDex.Web;
	using System.Data;
	using System.Data.SqlClient;
	using System.Net;
	using System.Text;
	using System.Security.Principal;
	using Microsoft.Win32;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using Microsoft.ApplicationBlocks.Data;
	using CoreLab.MySql;

	public class CheckUp : Page
	{
		/// <summary>
		/// Label that receives the whole report; Page_Load clears it at the start and replaces it
		/// with the finished markup at the end.
		/// </summary>
		protected System.Web.UI.WebControls.Label Results;

		/// <summary>
		/// Returns true when the file can be opened for appending, and also when the file does not
		/// exist. It opens and closes the writer without writing, so an existing file keeps its
		/// contents and a missing one is not created. Any exception, such as access denied or a
		/// lock held elsewhere, yields false.
		/// </summary>
		public bool CheckWrite(string filename)
		{
			try
			{
				if (File.Exists(filename))
				{
					StreamWriter sw = new StreamWriter(filename, true);
					sw.Close();
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Builds the report in sb and assigns it to the label once at the end. Tests append
		/// balanced li and ol markup, so a new test must open and close its own items and keep the
		/// section openers and closers in step.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				string filename;
				StringBuilder sb = new StringBuilder();

				// Clears the label first, so that if anything escapes the per-test handlers the
				// outer catch appends its message to an empty label rather than to earlier text.
				Results.Text = sb.ToString();
				sb.AppendFormat("<h3>Test started: {0}</h3>", DateTime.Now);

				sb.Append("<ol>");
				sb.Append("<li><b>Version Checks</b><ol>");

				// SmarterTicket check
				string sPortalVersion;
				try
				{
					// ToString(3) keeps major.minor.build of the executing assembly, so 2.1.1234.0
					// is shown as 2.1.1234.
					sPortalVersion = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(3);
					sb.Append("<li>SmarterTicket v" + sPortalVersion + ": <font color=green>pass</font></li>");
				}
				catch (Exception ex)
				{
					sb.Append("<li>SmarterTicket: <font color=red>**FAIL** - could not obtain</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
				}

				// Microsoft.Net Framework check
				string sFrameworkVersion;
				Version minNetVersion;
				Version refVersion;
				try
				{
					sFrameworkVersion = System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion();
					// The runtime reports a string such as v1.1.4322, and Substring(1) drops the
					// leading v. Against 1.1, whose build is undefined and compares lower,
					// 1.1.4322 passes while 1.0.3705 fails.
					refVersion = new Version(sFrameworkVersion.Substring(1));
					minNetVersion = new Version(1,1);
					if (refVersion > minNetVersion)
					{
						sb.Append("<li>Microsoft.Net Framework " + sFrameworkVersion + ": <font color=green>pass</font></li>");
					}
					else
					{
						sb.Append("<li>Microsoft.Net Framework " + sFrameworkVersion + ": <font color=red>**FAIL**</font> - Incorrect version</li>");
					}

				}
				catch(Exception ex)
				{
					sb.Append("<li>Microsoft.Net Framework: <font color=red>**FAIL** - could not obtain</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
				}

				// DirectX check
				RegistryKey rkDirectX;
				string sDirectXVersion;
				Version directVersion;
				try
				{
					// Opened read-only. A missing key gives null rather than an exception, while a
					// denied read throws and lands in the SKIPPED handler below.
					rkDirectX = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\DirectX", false);
					if (rkDirectX == null)
					{
						sb.AppendFormat("<li>DirectX UNDETECTED: <font color=red>**FAIL**</font> - DirectX not installed</li>");
					}
					else
					{
						// The default text comes back when the key exists but has no Version
						// value, so that case and a missing key report the same failure.
						sDirectXVersion = (string)rkDirectX.GetValue("Version", "Not Installed");
						if (sDirectXVersion == "Not Installed")
						{
							sb.AppendFormat("<li>DirectX UNDETECTED: <font color=red>**FAIL**</font> - DirectX not installed</li>");
						}
						else
						{
							try
							{
								// A dotted string such as 4.08.01.0810 parses to 4.8.1.810. A
								// string that is not a dotted number throws and is caught by the
								// handler just below.
								directVersion = new Version(sDirectXVersion);
								if (directVersion >= new Version(4,8))
								{
									// Minor and Build select the label: 4.8.0 shows 8.0, 4.8.1
									// shows 8.1 and 4.9.0 shows 9.0. Any other version at or above
									// 4.8 passes with a label built from Minor.Build, so 4.9.2
									// shows as 9.2.
									if (directVersion.Major == 4 && directVersion.Minor == 8 && directVersion.Build == 0)
									{
										sb.AppendFormat("<li>DirectX 8.0 (v{0}): <font color=green>pass</font></li>", sDirectXVersion);
									}
									else if (directVersion.Major == 4 && directVersion.Minor == 8 && directVersion.Build == 1)
									{
										sb.AppendFormat("<li>DirectX 8.1 (v{0}): <font color=green>pass</font></li>", sDirectXVersion);
									}
									else if (directVersion.Major == 4 && directVersion.Minor == 9 && directVersion.Build == 0)
									{
										sb.AppendFormat("<li>DirectX 9.0 (v{0}): <font color=green>pass</font></li>", sDirectXVersion);
									}
									else // Future DX version?
									{
										sb.AppendFormat("<li>DirectX {1}.{2} v{0}: <font color=green>pass</font></li>", sDirectXVersion, directVersion.Minor, directVersion.Build);
									}
								}
								else
								{
									// A version below 4.8 fails with the same Minor.Build label;
									// for example, 4.7.0 shows as 7.0.
									sb.AppendFormat("<li>DirectX {1}.{2} v{0}: <font color=red>**FAIL**</font> - Version not supported</li>", sDirectXVersion, directVersion.Minor, directVersion.Build);
								}
							}
							catch
							{
								sb.AppendFormat("<li>DirectX v{0}: <font color=red>**FAIL**</font> - Version not interpreted correctly</li>", sDirectXVersion);
							}
						}

						// The parse handler sits inside this branch, so this line is reached after
						// every inner outcome and the key is closed once the value has been
						// judged.
						rkDirectX.Close();

					}
				}
				catch (Exception)
				{
					// Any error while opening or reading the registry marks the test as skipped
					// rather than failed.
					sb.AppendFormat("<li>DirectX: <font color=black>SKIPPED</font></li>");
				}

				string sUserName = "";
				try
				{  
					// get current windows user name:
					WindowsPrincipal oWinPrincipal = new System.Security.Principal.WindowsPrincipal(WindowsIdentity.GetCurrent());
					sUserName = oWinPrincipal.Identity.Name;
					sb.AppendFormat("<li>NT Username to use for permissions: <b>{0}</b></li>", sUserName);
				}
				catch (Exception)
				{
					sb.AppendFormat("<li>NT Username to use for permissions: <font color=red>**FAIL**</font> - Unable to gather username information</li>");
				}

				// Each folder test reads a marker file, then writes a scratch file and deletes it
				// only when the write succeeded. A failed write marks the delete as SKIPPED, and a
				// failed delete leaves the scratch file in place.
				sb.Append("</ol></li><li><b>Folder Permissions</b><ol>");
				// attachments path
				StreamReader oFile;
				try
				{
					filename = WebPath.PhysicalAppPath + @"Attachments\AboutThisFolder.txt";
					// Opening the reader is enough to prove read access; nothing is actually read.
					oFile = new StreamReader(filename);
					oFile.Close();
					sb.Append("<li>/Attachments/ read test: <font color=green>pass</font></li>");
				}
				catch (Exception ex)
				{
					sb.Append("<li>/Attachments/ read test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
				}
				StreamWriter oFileWrite;
				try
				{
					filename = WebPath.PhysicalAppPath + @"Attachments\TestFile-DeleteMe.txt";
					// Passing false means overwrite, so a scratch file left by an earlier run is
					// truncated rather than grown.
					oFileWrite = new StreamWriter(filename, false);
					oFileWrite.WriteLine("This is a test file.  Feel free to delete it.");
					oFileWrite.Close();
					sb.Append("<li>/Attachments/ write test: <font color=green>pass</font></li>");
					try 
					{
						filename = WebPath.PhysicalAppPath + @"Attachments\TestFile-DeleteMe.txt";
						File.Delete(filename);
						sb.Append("<li>/Attachments/ delete test: <font color=green>pass</font></li>");
					}
					catch (Exception ex)
					{
						sb.Append("<li>/Attachments/ delete test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					}
				}
				catch (Exception ex)
				{
					sb.Append("<li>/Attachments/ write test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					sb.Append("<li>/Attachments/ delete test: SKIPPED</li>");
				}

				// config path
				try
				{
					filename = WebPath.PhysicalAppPath + @"Config\AboutThisFolder.txt";
					oFile = new StreamReader(filename);
					oFile.Close();
					sb.Append("<li>/Config/ read test: <font color=green>pass</font></li>");
				}
				catch (Exception ex)
				{
					sb.Append("<li>/Config/ read test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
				}
				try
				{
					filename = WebPath.PhysicalAppPath + @"Config\TestFile-DeleteMe.txt";
					oFileWrite = new StreamWriter(filename, false);
					oFileWrite.WriteLine("This is a test file.  Feel free to delete it.");
					oFileWrite.Close();
					sb.Append("<li>/Config/ write test: <font color=green>pass</font></li>");
					try 
					{
						filename = WebPath.PhysicalAppPath + @"Config\TestFile-DeleteMe.txt";
						File.Delete(filename);
						sb.Append("<li>/Config/ delete test: <font color=green>pass</font></li>");
					}
					catch (Exception ex)
					{
						sb.Append("<li>/Config/ delete test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					}
				}
				catch (Exception ex)
				{
					sb.Append("<li>/Config/ write test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					sb.Append("<li>/Config/ delete test: SKIPPED</li>");
				}

				// temp folder under config
				try
				{
					// The Temp folder under Config gets its own read, write and delete tests,
					// separate from those of its parent.
					filename = WebPath.PhysicalAppPath + @"Config\Temp\AboutThisFolder.txt";
					oFile = new StreamReader(filename);
					oFile.Close();
					sb.Append("<li>/Config/Temp/ read test: <font color=green>pass</font></li>");
				}
				catch (Exception ex)
				{
					sb.Append("<li>/Config/Temp/ read test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
				}

				try
				{
					filename = WebPath.PhysicalAppPath + @"Config\Temp\TestFile-DeleteMe.txt";
					oFileWrite = new StreamWriter(filename, false);
					oFileWrite.WriteLine("This is a test file.  Feel free to delete it.");
					oFileWrite.Close();
					sb.Append("<li>/Config/Temp/ write test: <font color=green>pass</font></li>");
					try 
					{
						filename = WebPath.PhysicalAppPath + @"Config\Temp\TestFile-DeleteMe.txt";
						File.Delete(filename);
						sb.Append("<li>/Config/Temp/ delete test: <font color=green>pass</font></li>");
					}
					catch (Exception ex)
					{
						sb.Append("<li>/Config/Temp/ delete test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					}
				}
				catch (Exception ex)
				{
					sb.Append("<li>/Config/Temp/ write test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					sb.Append("<li>/Config/Temp/ delete test: SKIPPED</li>");
				}

				// chartimages path
				try
				{
					filename = WebPath.PhysicalAppPath + @"ChartImages";
					// Listing the directory checks list rights separately from file read and
					// write; the returned array is discarded.
					DirectoryInfo oDir = new DirectoryInfo(filename);
					oDir.GetFiles();
					sb.Append("<li>/ChartImages/ list test: <font color=green>pass</font></li>");
				}
				catch (Exception ex)
				{
					sb.Append("<li>/ChartImages/ list test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
				}

				try
				{
					filename = WebPath.PhysicalAppPath + @"ChartImages\AboutThisFolder.txt";
					oFile = new StreamReader(filename);
					oFile.Close();
					sb.Append("<li>/ChartImages/ read test: <font color=green>pass</font></li>");
				}
				catch (Exception ex)
				{
					sb.Append("<li>/ChartImages/ read test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
				}
				try
				{
					filename = WebPath.PhysicalAppPath + @"ChartImages\TestFile-DeleteMe.txt";
					oFileWrite = new StreamWriter(filename, false);
					oFileWrite.WriteLine("This is a test file.  Feel free to delete it.");
					oFileWrite.Close();
					sb.Append("<li>/ChartImages/ write test: <font color=green>pass</font></li>");
					try 
					{
						filename = WebPath.PhysicalAppPath + @"ChartImages\TestFile-DeleteMe.txt";
						File.Delete(filename);
						sb.Append("<li>/ChartImages/ delete test: <font color=green>pass</font></li>");
					}
					catch (Exception ex)
					{
						sb.Append("<li>/ChartImages/ delete test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					}
				}
				catch (Exception ex)
				{
					sb.Append("<li>/ChartImages/ write test: <font color=red>**FAIL**</font> - " + HttpUtility.HtmlEncode(ex.ToString()) + "</li>");
					sb.Append("<li>/ChartImages/ delete test: SKIPPED</li>");
				}

				// file access
				sb.Append("</ol></li><li><b>File Permissions</b><ol>");
				// These two existing files are tested in place through CheckWrite, so their
				// contents are left unchanged.
				filename = WebPath.PhysicalAppPath + @"Config\SystemSettings.xml";
				if (CheckWrite(filename))
				{
					sb.Append("<li>/Config/SystemSettings.xml write test: <font color=green>pass</font></li>");
				}
				else
				{
					sb.Append("<li>/Config/SystemSettings.xml write test: <font color=red>**FAIL**</font></li>");
				}
				filename = WebPath.PhysicalAppPath + @"Config\UserDictionary.userdict";
				if (CheckWrite(filename))
				{
					sb.Append("<li>/Config/UserDictionary.userdict write test: <font color=green>pass</font></li>");
				}
				else
				{
					sb.Append("<li>/Config/UserDictionary.userdict write test: <font color=red>**FAIL**</font></li>");
				}
				
				// web checks
				sb.Append("</ol></li><li><b>Internet Connectivity</b><ol>");
				try
				{
					try
					{
						// Each request is independent, so one unreachable site does not stop the
						// others, and closing the response releases the connection. Any exception,
						// including a refused connection or an error status, is shown HTML-encoded
						// under the FAIL mark.
						WebRequest req = WebRequest.Create("http://www.yahoo.com");
						WebResponse resp = req.GetResponse();
						resp.Close();
						sb.AppendFormat("<li>Web test (Yahoo): <font color=green>pass</font></li>");
					}
					catch (Exception ex)
					{
						sb.AppendFormat("<li>Web test (Yahoo): <font color=red>**FAIL**</font><br>{0}</li>", HttpUtility.HtmlEncode(ex.ToString()));
					}
					try
					{
						WebRequest req = WebRequest.Create("http://www.google.com");
						WebResponse resp = req.GetResponse();
						resp.Close();
						sb.AppendFormat("<li>Web test (Google): <font color=green>pass</font></li>");
					}
					catch (Exception ex)
					{
						sb.AppendFormat("<li>Web test (Google): <font color=red>**FAIL**</font><br>{0}</li>", HttpUtility.HtmlEncode(ex.ToString()));
					}
					try
					{
						// The third target comes from UrlHelper.ActivationUrl, so this test
						// follows whatever address that property returns.
						WebRequest req = WebRequest.Create(UrlHelper.ActivationUrl);
						WebResponse resp = req.GetResponse();
						resp.Close();
						sb.AppendFormat("<li>Web test (EvbeDex Activation): <font color=green>pass</font></li>");
					}
					catch (Exception ex)
					{
						sb.AppendFormat("<li>Web test (EvbeDex Activation): <font color=red>**FAIL**</font><br>{0}</li>", HttpUtility.HtmlEncode(ex.ToString()));
					}
				}
				catch (Exception)
				{
				}

				// database checks
				bool bDatabaseConnected = false;
				sb.Append("</ol></li><li><b>Database Checks</b><ol>");
				try
				{
					// A null setting throws here and is caught by the outer handler, which reports
					// the string as failed and skips the connect and version tests. A blank
					// setting fails without an exception.
					if (Global.Settings.ConnectionString.Trim().Length == 0)
					{
						sb.AppendFormat("<li>SQL Connection string present: <font color=red>**FAIL**</font></li>");
					}
					else
					{
						sb.AppendFormat("<li>SQL Connection string present: <font color=green>pass</font></li>");
						try
						{
							// test connection
							bool bConnectSuccessful = TryConnectQuery(ConnectionString.Parse(Global.Settings.ConnectionString));
							if (!bConnectSuccessful)
							{
								sb.AppendFormat("<li>SQL Connect test: <font color=red>**FAIL**</font></li>");
							}
							else
							{
								sb.AppendFormat("<li>SQL Connect test: <font color=green>pass</font></li>");
								// Only a successful connect query sets this flag, and it gates the
								// integrity and activation sections further down.
								bDatabaseConnected = true;
								try
								{
									// Performs a data read before the versions are compared; if
									// that read throws, the version test is reported as failed.
									ConstantBase.Get(1);
									// Any mismatch fails. A current version of 0 means the schema
									// needs to be created, and any other difference means it needs
									// an upgrade.
									if (DatabaseManager.CurrentDatabaseVersion != DatabaseManager.MaxDatabaseVersion)
									{
										if (DatabaseManager.CurrentDatabaseVersion == 0)
										{
											sb.AppendFormat("<li>SQL SmarterTicket Version test: <font color=red>**FAIL** - needs created</font></li>");
										}
										else
										{
											sb.AppendFormat("<li>SQL SmarterTicket Version test: <font color=red>**FAIL** - needs upgrade</font></li>");
										}
									}
									else
									{
										sb.AppendFormat("<li>SQL SmarterTicket Version test: <font color=green>pass</font></li>");
									}
								}
								catch (Exception)
								{
									sb.AppendFormat("<li>SQL SmarterTicket Version test: <font color=red>**FAIL**</font></li>");
								}
							}
						}
						catch (Exception)
						{
							sb.AppendFormat("<li>SQL Connect test: <font color=red>**FAIL**</font></li>");
							sb.AppendFormat("<li>SQL SmarterTicket Version test: SKIPPED</li>");
						}
					}
				}
				catch (Exception)
				{
					sb.AppendFormat("<li>SQL Connection string present: <font color=red>**FAIL**</font></li>");
					sb.AppendFormat("<li>SQL Connect test: SKIPPED</li>");
					sb.AppendFormat("<li>SQL SmarterTicket Version test: SKIPPED</li>");
				}

				if (bDatabaseConnected)
				{
					try
					{
						// GetDbStatus supplies the pass or fail text together with details, and an
						// exception from it is reported as skipped.
						sb.AppendFormat("<li>SQL Data integrity test: {0}</li>", GetDbStatus());
					}
					catch (Exception)
					{
						sb.AppendFormat("<li>SQL Data integrity test: SKIPPED</li>");
					}
				}
				else
				{
					sb.AppendFormat("<li>SQL Data integrity test: SKIPPED</li>");
				}

				// license checks
				sb.Append("</ol></li><li><b>Activation Checks</b><ol>");
				if (bDatabaseConnected)
				{
					try
					{
						if (Licensing.IsLicenseActivated)
						{
							// A key equal to Licensing.FreeKey is reported as the free version.
							// Otherwise the agent count from the license is shown, with -1
							// displayed as Unlimited.
							if (Licensing.CurrentLicenseKey == Licensing.FreeKey)
							{
								sb.Append("<li>Product Activated Test (FREE version): <font color=green>pass</font></li>");
							}
							else
							{
								sb.Append("<li>Product Activated Test (Licensed for " + (Licensing.ProductLicense.MaxUsers == -1 ? "Unlimited" : Licensing.ProductLicense.MaxUsers.ToString()) + " Agents): <font color=green>pass</font></li>");
							}

							try
							{
								// A value of -1 means no limit, so only the count is shown.
								// Otherwise the activated agent count must not exceed MaxUsers:
								// with MaxUsers 5, five agents pass and six fail. The count is
								// queried again for the message, so it is read up to twice.
								if (Licensing.ProductLicense.MaxUsers == -1) // unlimited
								{
									sb.AppendFormat("<li>License Agent Limit ({0}/{1}): <font color=green>pass</font></li>", Agent.GetActivatedAgentCount(), "Unlimited");
								}
								else if (Agent.GetActivatedAgentCount() <= Licensing.ProductLicense.MaxUsers)
								{
									sb.AppendFormat("<li>License Agent Limit ({0}/{1}): <font color=green>pass</font></li>", Agent.GetActivatedAgentCount(), Licensing.ProductLicense.MaxUsers);
								}
								else
								{
									sb.AppendFormat("<li>License Agent Limit ({0}/{1}): <font color=red>**FAIL**</font></li>", Agent.GetActivatedAgentCount(), Licensing.ProductLicense.MaxUsers);
								}
							}
							catch (Exception)
							{
								sb.Append("<li>License Agent Limit: SKIPPED</li>");
							}
						}
						else
						{
							sb.Append("<li>Product Activated Test: <font color=red>**FAIL**</font></li>");
							sb.Append("<li>License Agent Limit: SKIPPED</li>");
						}
					}
					catch (Exception)
					{
						sb.Append("<li>Product Activated Test: <font color=red>**FAIL** - could not obtain</font></li>");
						sb.Append("<li>License Agent Limit: SKIPPED</li>");
					}
				}
				else
				{
					// Without a database connection the license state cannot be read, so both
					// items are skipped.
					sb.Append("<li>Activation Status: SKIPPED</li>");
					sb.Append("<li>License Agent Limit: SKIPPED</li>");
				}

				// charting checks
				sb.Append("</ol></li><li><b>Charting Checks</b><ol>");
				try
				{
					// Ten rows, with Name "0" to "9" and Val a random number from 0 to 199, give
					// the chart helper real data to draw.
					DataTable dt = new DataTable("results");

					dt.Columns.Add("Name", typeof(string));
					dt.Columns.Add("n",typeof(int));
					dt.Columns.Add("Val",typeof(int));
					Random rnd = new Random();
					for (int x = 0; x < 10; x++)
					{
						DataRow dr = dt.NewRow();
						dr["Name"] = x.ToString();
						dr["n"] = x;
						dr["Val"] = rnd.Next(200);
						dt.Rows.Add(dr);
					}

					// Both formats are generated at 200 by 120 pixels. The returned paths go
					// straight into img tags, so the report only shows the pictures if the browser
					// can also fetch the generated files.
					string pngfilepath = ChartHelper.GenerateBarChart(ChartHelper.BarChartTemplate.Standard, new Size(200, 120), dt, "Name", "Val", 0, null, "png");
					string jpgfilepath = ChartHelper.GenerateBarChart(ChartHelper.BarChartTemplate.Standard, new Size(200, 120), dt, "Name", "Val", 0, null, "jpg");

					sb.Append("<li>Chart generation test: <font color=green>pass</font><br>PNG-&gt;<img src=\"" + pngfilepath + "\"> JPG-&gt;<img src=\"" + jpgfilepath + "\"></li>");
				}
				catch (Exception ex)
				{
					sb.Append("<li>Chart generation test: <font color=red>**FAIL**" + HttpUtility.HtmlEncode(ex.ToString()) + "</font></li>");
				}

				sb.Append("</ol></ol>");
				sb.AppendFormat("<h3>Test finished: {0}</h3><hr>", DateTime.Now);

				// Replaces the label with the complete report in a single assignment.
				Results.Text = sb.ToString();
			}
			catch (Exception ex)
			{
				// Only errors outside the per-test handlers reach here, and the message is
				// appended after whatever the label already holds.
				Results.Text += " - Could not run tests - " + ex.ToString();
			}
		}

		/// <summary>
		/// Asks GeneralQueries for a set of reference checks and lists every check with unmatched
		/// records, together with the query from GenerateListQuery that shows them. The result
		/// starts with a space so it reads after the colon in the caller's item. It is pass when no
		/// check failed, including when the set is empty, and FAIL plus the list otherwise.
		/// </summary>
		private string GetDbStatus()
		{
			StringBuilder sb = new StringBuilder();
			int nFails = 0;
			int nPasses = 0;

			sb.Append("<ol>");
			SqlReference[] arrRefs = GeneralQueries.GetDbStatus();
			foreach (SqlReference sr in arrRefs)
			{
				if (sr.FailedRecords != 0)
				{
					// Argument 3 adds the plural ending: 1 gives "record" and 2 gives "records".
					sb.AppendFormat("<li>{0}:<br>{1} unmatched record{3} - run the following to see details:<br><font color=navy>{2}</font></li>", sr.ToString(), sr.FailedRecords, sr.GenerateListQuery(), sr.FailedRecords == 1 ? string.Empty : "s");
					nFails ++;
				}
				else
				{
					nPasses++;
				}
			}
			sb.Append("</ol>");

			if (nFails > 0)
			{
				return " <font color=red>**FAIL**</font>" + sb.ToString();
			}
			else
			{
				return " <font color=green>pass</font>";
			}
		}

		#region ConnectTestQueries
		/// <summary>
		/// Tests the connection with the default query for its database engine.
		/// </summary>
		public static bool TryConnectQuery(ConnectionString cs)
		{
			return TryConnectQuery(cs,"");
		}

		/// <summary>
		/// Returns true only when the query yields at least one row; any exception is swallowed and
		/// gives false. An empty query is replaced by a per-engine date query. Database types other
		/// than SQL Server, MSDE and MySQLDirect are not contacted and return true.
		/// </summary>
		public static bool TryConnectQuery(ConnectionString cs, string query)
		{
			string q = query;
			bool bSuccess = false;
			if (cs.DatabaseType == DataLayerGenerator_DatabaseType.Microsoft_Sql_Server || cs.DatabaseType == DataLayerGenerator_DatabaseType.MSDE)
			{
				if (q == "")
					q = "select GetDate()";
				try
				{
					// The query runs inside the DataLayerImpersonate scope, which is disposed
					// before the result is returned.
					using (DataLayerImpersonate dli = new DataLayerImpersonate())
					{
						using (SqlDataReader dr = SqlHelper.ExecuteReader(cs.ToString(), CommandType.Text, q))
						{
							if (dr.Read())
							{
								bSuccess = true;
							}
						}
					}
				}
				catch 
				{
					bSuccess = false;
				}
			}
			else if (cs.DatabaseType == DataLayerGenerator_DatabaseType.MySQLDirect)
			{
				if (q == "")
					q = "select CURRENT_DATE";
				try
				{
					// MySQL needs an explicitly opened connection passed to the helper, and the
					// using block disposes it even if Open or the query throws.
					using (MySqlConnection con = new CoreLab.MySql.MySqlConnection(cs.ToString()))
					{
						con.Open();
						using (MySqlDataReader dr = MySQLDirectHelper.ExecuteReader(con, CommandType.Text, q))
						{
							if (dr.Read())
							{
								bSuccess = true;
							}
						}
						con.Close();
					}
				}
				catch (Exception)
				{
					bSuccess = false;
				}
			}
			else bSuccess = true;

			return bSuccess;
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Attaches Page_Load to the Load event before the base Init runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
