/*
 * Admin page that lists the skin folders under the physical skin path, sets the active skin,
 * deletes a skin folder, and installs a new skin from an uploaded zip. On a first (non-postback)
 * load, the "del" and "edit" query-string requests are handled, and then the grid is rebuilt from
 * every folder holding a Skin.xml. An upload is saved and extracted into a temporary folder under
 * Uploads, named by vsPackageID. Files with extensions not on a list are removed, and the upload
 * is rejected unless four required files exist and no HTML file contains server-side markup. Each
 * top-level HTML file with a [BODY] marker is split into four .ascx controls, CSS "~/" paths are
 * rewritten, and the extracted folder is moved to a folder named after the zip. HtmlToAscx
 * rebuilds the temporary path from vsPackageID, so it relies on the ViewState id set during the
 * same upload request.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net.Mail;
using System.Threading;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System.Globalization;

namespace EvbeDex.SmarterTicket.SystemAdmin
{
	/// <summary>
	/// The designer-declared controls are bound from the page markup; only ListTable,
	/// UploadSkinTable, File1, HoverGridSkins and the two click-wired buttons are used by the code
	/// here.
	/// </summary>
	public class frmSkins : EvbeDex.SmarterTicket.HelperClasses.CustomPage
	{
        protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel1;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton UploadSkinButton;
        protected EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SkinOptions;
        protected EvbeDex.Web.Controls.HoverGrid HoverGridSkins;
        protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel2;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton Skintextimagebutton1;
        protected EvbeDex.SmarterTicket.UserControls.SkinTextImageButton Skintextimagebutton2;
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
        protected EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel8;
        protected HtmlTable ListTable;
        protected HtmlTable UploadSkinTable;
        protected HtmlInputFile File1;

		public frmSkins()
		{
			AdminOnly = true;
            base.SkinPart = "Standard";
		}

		/// <summary>
		/// SetLinks and UpdateSkinList run on every request, postbacks included. Delete and edit
		/// requests arrive as plain GET links, so they are handled only when the request is not a
		/// postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			SetLinks();

			if (!IsPostBack)
			{
				// Both handlers redirect back to the bare page when they succeed, so
				// UpdateSkinList below runs only when neither request was present or one of them
				// failed.
				DeleteIfRequested();
				EditIfRequested();
			}

			// The list is rebuilt after any change so the grid shows the folders as they are now
			// on disk.
			UpdateSkinList();
		}

		private void SetLinks()
		{
            // Column positions 1 and 2 must match the grid columns defined in the markup; the
            // headers are localized on each request.
            HoverGridSkins.Columns[1].HeaderText = PageString("SkinName");
            HoverGridSkins.Columns[2].HeaderText = PageString("Description");
		}

		private void UpdateSkinList()
		{
			DataTable dtSkinList = GetSkinList();
			// Sorting through DefaultView is enough because binding a DataTable uses its default
			// view, so rows show ordered by folder name and not in directory order.
			dtSkinList.DefaultView.Sort = "SkinName";
			HoverGridSkins.DataSource = dtSkinList;
			HoverGridSkins.DataBind();
		}
		/// <summary>
		/// Builds an all-string table with one row per direct subfolder of the skin path that holds
		/// exactly one Skin.xml; other folders, including Uploads while it has no Skin.xml, are
		/// skipped. Any exception stops the scan, puts its message in ResultFailure, and returns
		/// the rows gathered so far.
		/// </summary>
		private DataTable GetSkinList()
		{
			DataTable dtSkinList = new DataTable();
			dtSkinList.Columns.Add("img"); 
            dtSkinList.Columns.Add("deleteLink");
            dtSkinList.Columns.Add("editURL"); 
			dtSkinList.Columns.Add("SkinName");
			dtSkinList.Columns.Add("SkinDescription");

			try
			{
                DirectoryInfo di = new DirectoryInfo(EvbeDex.Web.WebPath.PhysicalSkinPath);

				foreach (DirectoryInfo diSkin in di.GetDirectories())
				{
					FileInfo[] fi = diSkin.GetFiles("Skin.xml");
					if (fi.Length == 1)
					{
						// The folder name is only a starting value; the title from Skin.xml
						// replaces it on the next lines.
						string title = diSkin.Name;
                        string skinpackagename = diSkin.Name;
						EvbeDex.Web.SkinXml skinProps = EvbeDex.Web.SkinXml.GetSkinXml(fi[0].FullName);
						title = skinProps.Title;
                        // The "_default" folder is matched without regard to case and marked as
                        // protected, matching the refusal in DeleteIfRequested.
                        if (skinpackagename.ToLower(CultureInfo.InvariantCulture) == "_default")
                        {
                            title += " " + PageString("Protected");
                        }

						DataRow sr = dtSkinList.NewRow();

                        // This comparison is case-sensitive, so the active-skin marker appears
                        // only when the folder name matches the stored selection exactly; every
                        // other row gets a spacer image.
                        if (skinpackagename == Global.SelectedSkin)
						{
							sr["img"] = Global.SelectedSkinVPath + "Images/Misc/Yellow.gif";
						}
						else
						{
                            sr["img"] = EvbeDex.Web.WebPath.VirtualAppPath + "spacer.gif";
						}

                        // The folder name is URL-encoded into the link, e.g. "My Skin" becomes
                        // "del=My+Skin", and Request.QueryString decodes it back to the exact
                        // folder name.
                        sr["deleteLink"] = "<a href=\"frmSkins.aspx?del=" + HttpUtility.UrlEncode(skinpackagename) + "\">" + GlobalString("@deleteLower") + "</a>";
                        sr["editURL"] = "frmSkins.aspx?edit=" + HttpUtility.UrlEncode(skinpackagename);
                        sr["SkinName"] = skinpackagename;
                        sr["SkinDescription"] = title;

						dtSkinList.Rows.Add(sr);
					}
				}
			}
			catch (Exception ex)
			{
				ResultFailure = ex.Message;
			}

			return dtSkinList;
		}

        /// <summary>
        /// Sets the skin named by the "edit" query value as active in both settings stores and
        /// redirects back. Settings are reloaded from the file and then the database before the
        /// change, so the values saved back are the ones just read plus the new skin. The global
        /// selection is also updated so later requests pick up the new skin at once.
        /// </summary>
        private void EditIfRequested()
        {
            string editPakage = Request.QueryString["edit"];
            if (editPakage == null || editPakage.Length == 0)
            {
                return;
            }
            try
            {
                string s = Global.Settings.DB_SelectedSkin;
                Global.Settings.Load(HelperClasses.Settings.SettingsLocation.File);
                Global.Settings.Load(HelperClasses.Settings.SettingsLocation.Database);

                Global.Settings.DB_SelectedSkin = editPakage;
                Global.SelectedSkin = editPakage;
                Global.Settings.Save(HelperClasses.Settings.SettingsLocation.File);
                Global.Settings.Save(HelperClasses.Settings.SettingsLocation.Database);
                Response.Redirect("frmSkins.aspx");
            }
            catch
            {
                // Any failure while loading or saving reports one generic message; the exception
                // detail is not shown.
                ResultFailure = GlobalString("@FailedToSaveSettings");
            }
        }

		/// <summary>
		/// Removes the skin folder named by the "del" query value. The request is refused if the
		/// name is "_default" in any case or does not resolve to a direct child of the skin folder.
		/// On success the page redirects; on failure the full exception text goes to ResultFailure.
		/// </summary>
		private void DeleteIfRequested()
		{
			string deletePakage = Request.QueryString["del"];
			if (deletePakage == null || deletePakage.Length == 0)
			{
				return;
			}

			string selectedSkin = deletePakage;
			switch (selectedSkin)
			{
				case "":
					ResultFailure = PageString("ErrorPleaseMakeSelection");
					return;
			}

            if (selectedSkin.ToLower(CultureInfo.InvariantCulture) == "_default")
            {
                ResultFailure = PageString("ErrorItemProtected");
                return;
            }

            if (!IsSkinFolder(selectedSkin))
            {
                ResultFailure = PageString("ErrorPleaseMakeSelection");
                return;
            }


            // Read-only flags are cleared first because a recursive Directory.Delete fails on
            // read-only files. Failures here are ignored so the delete is still attempted.
            try
            {
                DirectoryInfo di = new DirectoryInfo(EvbeDex.Web.WebPath.PhysicalSkinPath + selectedSkin);
                RecursiveUnsetReadOnly(di);
            }
            catch {}
            
			try
			{
                Thread.Sleep(300);
                Directory.Delete(EvbeDex.Web.WebPath.PhysicalSkinPath + selectedSkin, true);
                Thread.Sleep(300);
                ResultSuccess = PageString("SkinDeleted");
                Response.Redirect("frmSkins.aspx");
            }
            catch (Exception ex)
            {
                ResultFailure = ex.ToString();
            }
		}

        /// <summary>
        /// Returns true only when the name resolves to a folder directly inside the skin root.
        /// Names with a directory or volume separator are rejected at once. Example with root
        /// C:\Site\Skins\: "Blue" resolves to C:\Site\Skins\Blue, its parent equals the root, so
        /// the result is true. ".." resolves to C:\Site, whose parent C:\ differs, so the result is
        /// false. "." resolves to the root itself and is also false. Any path exception returns
        /// false.
        /// </summary>
        private bool IsSkinFolder(string skinName)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            if (skinName.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) != -1)
            {
                return false;
            }
            try
            {
                string basePath = EvbeDex.Web.WebPath.PhysicalSkinPath;
                // Trailing separators are trimmed from both sides so that "C:\Site\Skins\" and
                // "C:\Site\Skins" compare equal; an empty base path falls back to the current
                // directory.
                string root = Path.GetFullPath(basePath.Length == 0 ? "." : basePath).TrimEnd(separators);
                string target = Path.GetFullPath(basePath + skinName).TrimEnd(separators);
                string parent = Path.GetDirectoryName(target);
                return parent != null && string.Equals(parent.TrimEnd(separators), root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the read-only flag on every file in the tree, recursing depth-first; folder
        /// attributes are left unchanged.
        /// </summary>
        public void RecursiveUnsetReadOnly(DirectoryInfo di)
        {
            foreach (FileInfo fi in di.GetFiles())
            {
                // The flag is subtracted only after checking that it is set, so the subtraction
                // cannot disturb other attribute bits.
                if ((fi.Attributes & FileAttributes.ReadOnly) != 0)
                    fi.Attributes -= FileAttributes.ReadOnly;
            }
            foreach (DirectoryInfo folder in di.GetDirectories())
            {
                RecursiveUnsetReadOnly(folder);
            }
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so that the Load and Click handlers are
			// attached before the page raises those events.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.UploadSkinButton.Click += new System.EventHandler(this.UploadSkinButton_Click);
            this.Skintextimagebutton1.Click += new System.EventHandler(this.Skintextimagebutton1_Click);
            this.Title = "<font color=red>[$TITLE]</font>";
            this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        /// <summary>
        /// Swaps the visible panel from the skin list to the upload form; the list is still
        /// data-bound on this postback.
        /// </summary>
        private void UploadSkinButton_Click(object sender, System.EventArgs e)
        {
            UploadSkinTable.Visible = true;
            ListTable.Visible = false;
        }

        /// <summary>
        /// Installs a skin from the posted zip. The zip is saved into Uploads\&lt;package id&gt;,
        /// and every zip in that folder is extracted into its Extracted subfolder. The handler
        /// removes disallowed files, checks for required files and server markup, converts the HTML
        /// and CSS, and moves the result to Skins\&lt;zip name&gt;. Each rejection deletes the
        /// temporary files and sets vsPackageID to "new", so the next attempt uses a fresh folder.
        /// Exceptions from extraction or conversion are not caught here.
        /// </summary>
        private void Skintextimagebutton1_Click(object sender, System.EventArgs e)
        {

            // GetFileName keeps only the last segment of the client-supplied path; the full target
            // path is built before the empty check but is not used until after it.
            string sfileName = Path.GetFileName(File1.Value);
            string newFileName = EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads\\" + vsPackageID + "\\" + sfileName;

            if (sfileName == "")
            {
                ResultFailure = PageString("ErrorPleaseLocateFile");
                return;
            }

            if (Path.GetExtension(sfileName.ToLower(CultureInfo.InvariantCulture)) != ".zip")
            {
                ResultFailure = PageString("ErrorMustBeZip");
                return;
            }

            DirectoryInfo di = new DirectoryInfo(EvbeDex.Web.WebPath.PhysicalSkinPath);
            // CreateSubdirectory does nothing harmful when the folder already exists, so repeated
            // uploads in the same session reuse Uploads and the package folder.
            DirectoryInfo disub1 = di.CreateSubdirectory("Uploads");
            disub1.CreateSubdirectory(vsPackageID);
            File1.PostedFile.SaveAs(newFileName);

            di = new DirectoryInfo(EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads\\" + vsPackageID);

            DirectoryInfo disub = di.CreateSubdirectory("Extracted");

            string Outputpath = disub.FullName;
            foreach (FileInfo fi in di.GetFiles())
            {
                if (fi.Extension.ToLower(CultureInfo.InvariantCulture) == ".zip")
                {
                    UnZipFile(fi.FullName, Outputpath);
                }
            }

            // Filtering runs before the required-file check, so a required file with a disallowed
            // extension would be gone by then; all four required names carry allowed extensions.
            DeleteInvalidFiles(Outputpath);

            // Check files
            if (!File.Exists(Path.Combine(Outputpath, "Login.htm")) || !File.Exists(Path.Combine(Outputpath, "Plain.htm")) || !File.Exists(Path.Combine(Outputpath, "Standard.htm")) || !File.Exists(Path.Combine(Outputpath, "Skin.xml")))
            {
                try
                {
                    File.Delete(newFileName);
                    Directory.Delete(Outputpath, true);
                    Directory.Delete(EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads\\" + vsPackageID, true);
                }
                catch { }
                ResultFailure = PageString("RequiredFileNotFound");
                vsPackageID = "new";
                return;
            }

            // Check HTM for ASP content
            di = new DirectoryInfo(Outputpath);
            foreach (FileInfo fi in di.GetFiles())
            {
                if (fi.Extension.ToLower(CultureInfo.InvariantCulture) == ".htm" || fi.Extension.ToLower(CultureInfo.InvariantCulture) == ".html")
                {
                    StreamReader stmIn = null;
                    try
                    {
                        stmIn = new StreamReader(fi.FullName);
                        string test = stmIn.ReadToEnd();
                        // A file is rejected if it contains "<%" or "<#", or "runat" as a whole
                        // word followed by optional spaces and "=", in any case. The only server
                        // markup in the generated controls is therefore what HtmlToAscx adds.
                        if (test.IndexOf("<%") != -1 || test.IndexOf("<#") != -1 || System.Text.RegularExpressions.Regex.IsMatch(test, @"\brunat\s*=", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            try
                            {
                                File.Delete(newFileName);
                                Directory.Delete(Outputpath, true);
                                Directory.Delete(EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads\\" + vsPackageID, true);
                            }
                            catch { }
                            ResultFailure = PageString("RestrictedElementsInHTML");
                            vsPackageID = "new";
                            return;
                        }
                    }
                    catch { }
                    finally
                    {
                        if (stmIn != null)
                        {
                            stmIn.Close();
                        }
                    }
                }
            }

            // The skin name is the zip name without its last extension, with unsafe characters,
            // dots and spaces turned into underscores. Example: "My Skin.v2.zip" gives "My
            // Skin.v2" and then "My_Skin_v2".
            string skinname = sfileName.Substring(0, sfileName.LastIndexOf("."));
            foreach (char ic in Path.InvalidPathChars)
            {
                skinname = skinname.Replace(ic, '_');
            }
            skinname = skinname.Replace(Path.AltDirectorySeparatorChar, '_');
            skinname = skinname.Replace(Path.DirectorySeparatorChar, '_');
            skinname = skinname.Replace(Path.PathSeparator, '_');
            skinname = skinname.Replace(Path.VolumeSeparatorChar, '_');
            skinname = skinname.Replace('.', '_');
            skinname = skinname.Replace(' ', '_');

            // Convert
            di = new DirectoryInfo(Outputpath);
            // Only files at the top of Extracted are converted; HTML and CSS in subfolders are
            // copied as they are.
            foreach (FileInfo fi in di.GetFiles())
            {
                if (fi.Extension.ToLower(CultureInfo.InvariantCulture) == ".htm" || fi.Extension.ToLower(CultureInfo.InvariantCulture) == ".html")
                {
                    StreamReader stm = new StreamReader(fi.FullName);
                    string test = stm.ReadToEnd();
                    stm.Close();
                    // Convert files
                    int bpos = test.IndexOf("[BODY]");
                    // Files without the [BODY] marker are not split and produce no controls. A
                    // file that has the marker must also have a "<body" tag before it and a
                    // "</body>" tag after it for the splits below.
                    if (bpos != -1)
                    {
                        string[] body = new string[2];
                        body[0] = test.Substring(0, bpos);
                        // 6 is the length of "[BODY]", so body[1] starts just after the marker and
                        // the marker itself is dropped.
                        body[1] = test.Substring(bpos + 6);

                        int bodyStart = body[0].ToLower(CultureInfo.InvariantCulture).IndexOf("<body");
                        // The header is cut just after the '>' that closes the first "<body" tag.
                        // Example: in "<html><body class=x>[BODY]", bodyStart is 6 and '>' is at
                        // 19, so bodyLength is 14. header[0] is "<html><body class=x>" and
                        // header[1] is empty.
                        int bodyLength = body[0].ToLower(CultureInfo.InvariantCulture).IndexOf(">", bodyStart) - bodyStart + 1;


                        string[] header = new string[2];
                        header[0] = body[0].Substring(0, bodyStart + bodyLength);
                        header[1] = body[0].Substring(bodyStart + bodyLength);

                        // Each split part becomes its own control, named after the source file;
                        // Standard.htm yields Standard-OuterHeader, -InnerHeader, -InnerFooter and
                        // -OuterFooter.ascx.
                        StreamWriter stmout = new StreamWriter(Path.Combine(Outputpath, Path.GetFileNameWithoutExtension(fi.Name) + "-OuterHeader.ascx"));
                        stmout.Write(HtmlToAscx(header[0], "ContentControl.ascx.cs", "SMWeb.Skins._controls.ContentControl", skinname));
                        stmout.Close();

                        stmout = new StreamWriter(Path.Combine(Outputpath, Path.GetFileNameWithoutExtension(fi.Name) + "-InnerHeader.ascx"));
                        stmout.Write(HtmlToAscx(header[1], "ContentControl.ascx.cs", "SMWeb.Skins._controls.ContentControl", skinname));
                        stmout.Close();

                        int btpos = body[1].ToLower(CultureInfo.InvariantCulture).IndexOf("</body>");
                        string[] footer = new string[2];
                        // 7 is the length of "</body>", so the inner footer ends with the closing
                        // body tag and the outer footer holds whatever follows it.
                        footer[0] = body[1].Substring(0, btpos + 7);
                        footer[1] = body[1].Substring(btpos + 7);

                        stmout = new StreamWriter(Path.Combine(Outputpath, Path.GetFileNameWithoutExtension(fi.Name) + "-InnerFooter.ascx"));
                        stmout.Write(HtmlToAscx(footer[0], "ContentControl.ascx.cs", "SMWeb.Skins._controls.ContentControl", skinname));
                        stmout.Close();

                        stmout = new StreamWriter(Path.Combine(Outputpath, Path.GetFileNameWithoutExtension(fi.Name) + "-OuterFooter.ascx"));
                        stmout.Write(HtmlToAscx(footer[1], "ContentControl.ascx.cs", "SMWeb.Skins._controls.ContentControl", skinname));
                        stmout.Close();
                    }
                }
                if (fi.Extension.ToLower(CultureInfo.InvariantCulture) == ".css")
                {
                    StreamReader stmculture = new StreamReader(fi.FullName);
                    string culturefile = stmculture.ReadToEnd();
                    stmculture.Close();
                    System.Threading.Thread.Sleep(100);
                    // The CSS file is overwritten in place with its converted text.
                    StreamWriter stmout = new StreamWriter(fi.FullName);
                    stmout.Write(ConvertCss(culturefile, skinname));
                    stmout.Close();
                }
            }

            // Any existing skin with the same name is removed first because DirectoryInfo.MoveTo
            // fails when the target folder already exists; a failed delete is ignored here and
            // surfaces at the move.
            string finaldir = Path.Combine(EvbeDex.Web.WebPath.PhysicalSkinPath, skinname);
            try
            {
                Directory.Delete(finaldir, true);
            }
            catch
            {
            }

            Thread.Sleep(1500);

            di = new DirectoryInfo(Outputpath);
            di.MoveTo(finaldir);

            try
            {
                // After the move, the package folder holds only the saved zip. It is deleted, and
                // Uploads itself is removed once it is empty, which keeps it out of the skin list.
                DirectoryInfo dirtemp = new DirectoryInfo(EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads\\" + vsPackageID);
                dirtemp.Delete(true);
                Thread.Sleep(500);
                DirectoryInfo uploadsubdir = new DirectoryInfo(EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads");
                if (uploadsubdir.GetDirectories().Length == 0 && uploadsubdir.GetFiles().Length == 0)
                {
                    uploadsubdir.Delete(true);
                }
            }
            catch { }

            Thread.Sleep(500);
            Response.Redirect("frmSkins.aspx");
        }
        /// <summary>
        /// Temporary package id kept in ViewState so postbacks of the same page reuse one upload
        /// folder. The getter creates "temp_" plus a new GUID in its default hyphenated form
        /// whenever the stored value is missing, empty or lacks that prefix. The setter reacts only
        /// to "new", which replaces the id; any other value is ignored.
        /// </summary>
        public string vsPackageID
        {
            set
            {
                if (value == "new")
                {
                    this.ViewState["PackageID"] = "temp_" + Guid.NewGuid().ToString("");
                }
            }
            get
            {
                object o = this.ViewState["PackageID"];
                if (o == null || o.ToString() == "" || !o.ToString().StartsWith("temp_"))
                {
                    o = "temp_" + Guid.NewGuid().ToString("");
                    this.ViewState["PackageID"] = o;
                }
                return o.ToString();
            }
        }

        /// <summary>
        /// Recursively deletes every file whose extension is not one of the twelve listed. A file
        /// with no extension has an empty extension and is deleted too.
        /// </summary>
        private void DeleteInvalidFiles(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo fi in di.GetFiles())
            {
                string ext = fi.Extension.ToLower(CultureInfo.InvariantCulture);
                if (ext != ".gif" && ext != ".jpg" && ext != ".bmp" && ext != ".png" &&
                    ext != ".htm" && ext != ".html" && ext != ".css" && ext != ".txt" &&
                    ext != ".pdf" && ext != ".js" && ext != ".vb" && ext != ".xml")
                {
                    fi.Delete();
                }
            }
            foreach (DirectoryInfo subdi in di.GetDirectories())
            {
                DeleteInvalidFiles(subdi.FullName);
            }
        }
        /// <summary>
        /// Extracts every entry of the zip below OutputPath, keeping its folders. An entry is
        /// refused if its names contain ':' or "..", its file name contains a backslash, its folder
        /// starts with a backslash, or its combined folder does not start with OutputPath (ignoring
        /// case). One refused entry throws and stops the extraction, leaving earlier entries
        /// written. Example: "img/a.gif" becomes Extracted\img\a.gif.
        /// </summary>
        private void UnZipFile(string PathAndFile, string OutputPath)
        {
            ZipInputStream s = new ZipInputStream(File.OpenRead(PathAndFile));

            ZipEntry theEntry;
            while ((theEntry = s.GetNextEntry()) != null)
            {
                string directoryName = Path.GetDirectoryName(theEntry.Name);
                string fileName = Path.GetFileName(theEntry.Name);
                string fullPath = Path.Combine(OutputPath, directoryName);
                string fullPathAndFile = Path.Combine(fullPath, fileName);
                // IF the user is trying to access another thing up the paths.
                if (!fullPath.ToLower(CultureInfo.InvariantCulture).StartsWith(OutputPath.ToLower(CultureInfo.InvariantCulture)) || fileName.IndexOf(":") != -1 || directoryName.IndexOf(":") != -1 || fileName.IndexOf("..") != -1 || directoryName.IndexOf("..") != -1 || fileName.IndexOf("\\") != -1 || directoryName.StartsWith("\\"))
                {
                    throw new Exception(PageString("ErrorFileInArchiveNotPermitted"));
                }
                Directory.CreateDirectory(fullPath);
                // Folder-only entries have an empty file name and just create their directory.
                if (fileName != String.Empty)
                {
                    FileStream streamWriter = File.Create(fullPathAndFile);

                    int size = 2048;
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        // ZipInputStream.Read returns 0 at the end of the current entry, so this
                        // loop copies exactly one entry's data in chunks of up to 2048 bytes.
                        size = s.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();
                }
            }
            s.Close();
        }

        /// <summary>
        /// Same extraction with the folder structure dropped: each entry's file name goes straight
        /// into OutputPath, and a later entry with the same name overwrites an earlier one. Only
        /// the file-name part is checked.
        /// </summary>
        private void UnZipFileFlat(string PathAndFile, string OutputPath)
        {
            ZipInputStream s = new ZipInputStream(File.OpenRead(PathAndFile));

            ZipEntry theEntry;
            while ((theEntry = s.GetNextEntry()) != null)
            {
                string fileName = Path.GetFileName(theEntry.Name);
                string fullPathAndFile = Path.Combine(OutputPath, fileName);

                // IF the user is trying to access another thing up the paths.
                if (fileName.IndexOf(":") != -1 || fileName.IndexOf("..") != -1 || fileName.IndexOf("\\") != -1)
                {
                    throw new Exception(PageString("ErrorFileInArchiveNotPermitted"));
                }

                if (fileName != String.Empty)
                {
                    FileStream streamWriter = File.Create(fullPathAndFile);

                    int size = 2048;
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        size = s.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();
                }
            }
            s.Close();
        }

        /// <summary>
        /// Turns one HTML fragment into user-control markup. It adds a Control directive inheriting
        /// classname, replaces bracket tokens with inline expressions or server controls, and
        /// inserts Register directives at the front. Because each Insert(0) goes before the
        /// previous one, the last directive inserted appears first. Quoted references to extracted
        /// files are then rewritten to skin-rooted paths, and the remaining "~/" is replaced with
        /// &lt;%=VR%&gt;.
        /// </summary>
        private string HtmlToAscx(string content, string codebehind, string classname, string skinname)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<%@ Control Language=\"c#\" AutoEventWireup=\"false\"  Inherits=\"{1}\" TargetSchema=\"http://schemas.microsoft.com/intellisense/ie5\" enableViewState=\"False\" %>\r\n", codebehind, classname);
            sb.Append(content);
            sb.Replace("[PAGETITLE]", "<%=PageTitle%>");
            sb.Replace("[HEADITEMS]", "<%=HeadItems%>");
            sb.Replace("[FOOTERCONTENT]", "<%=FooterContent%>");
            sb.Replace("[PRODUCTNAMEANDVERSION]", "<%=ProductTitle%>");
            sb.Replace("[SERVERTIME]", "<%=ServerTime%>");
            sb.Replace("[TIPTEXT]", "<%=TipText%>");
            sb.Replace("[COPYRIGHT]", "<%=Copyright%>");
            sb.Insert(0, "<%@ Register TagPrefix=\"SKIN\" Namespace=\"EvbeDex.SmarterTicket.UserControls\" Assembly=\"SmarterTicket\" %>\r\n");
            sb.Insert(0, "<%@ Register TagPrefix=\"SMWC\" Namespace=\"EvbeDex.SmarterTicket.UserControls\" Assembly=\"SmarterTicket\" %>\r\n");
            // The presence checks are needed because a Register directive must be added only when
            // its control is used.
            if (sb.ToString().IndexOf("[MENU]") != -1)
            {
                sb.Replace("[MENU]", "<stskin:PullDownMenu id=\"pulldownmenu1\" runat=\"server\" enableViewState=\"False\"></stskin:PullDownMenu>");
                sb.Insert(0, "<%@ Register TagPrefix=\"stskin\" TagName=\"PullDownMenu\" Src=\"../_controls/PullDownMenu.ascx\" %>\r\n");
            }
            // When [SIDEBAR] is present, the whole sidebar set is emitted and the [FOLDERLIST],
            // [LOGGEDINAS], [ACTIVEGROUPS] and [SEARCHBAR] tokens are left untouched.
            if (sb.ToString().IndexOf("[SIDEBAR]") != -1)
            {
                sb.Insert(0, "<%@ Register TagPrefix=\"stskin\" TagName=\"SidebarTicketsCtrl\" Src=\"../../UserControls/SidebarTicketsCtrl.ascx\" %>\r\n");
                sb.Replace("[SIDEBAR]", "<SKIN:SidebarLoggedInAs id=\"loggedinas1\" runat=\"server\"></SKIN:SidebarLoggedInAs>\r\n<SKIN:SidebarSearch id=\"searchbar1\" runat=\"server\"></SKIN:SidebarSearch>\r\n<stskin:SidebarTicketsCtrl id=\"Folderlist2\" runat=\"server\"></stskin:SidebarTicketsCtrl>\r\n<SKIN:SidebarLinks id=\"SidebarLinks1\" runat=\"server\"></SKIN:SidebarLinks>\r\n<SMWC:SidebarNotification id=\"SidebarNotification1\" runat=\"server\"></SMWC:SidebarNotification><SMWC:SIDEBARFREEVERSION id=\"SidebarFreeVersion1\" runat=\"server\"></SMWC:SIDEBARFREEVERSION>");
            }
            else
            {
                if (sb.ToString().IndexOf("[FOLDERLIST]") != -1)
                {
                    sb.Replace("[FOLDERLIST]", "<stskin:SidebarTicketsCtrl id=\"Folderlist2\" runat=\"server\"></stskin:SidebarTicketsCtrl>\r\n<SKIN:SidebarLinks id=\"SidebarLinks1\" runat=\"server\"></SKIN:SidebarLinks>\r\n<stskin:FolderList id=\"folderlist1\" runat=\"server\"></stskin:FolderList>");
                    sb.Insert(0, "<%@ Register TagPrefix=\"stskin\" TagName=\"FolderList\" Src=\"../_controls/FolderList.ascx\" %>\r\n");
                    sb.Insert(0, "<%@ Register TagPrefix=\"stskin\" TagName=\"SidebarTicketsCtrl\" Src=\"../../UserControls/SidebarTicketsCtrl.ascx\" %>\r\n");
                }
                if (sb.ToString().IndexOf("[LOGGEDINAS]") != -1)
                {
                    sb.Replace("[LOGGEDINAS]", "<SKIN:SidebarLoggedInAs id=\"loggedinas1\" runat=\"server\"></SKIN:SidebarLoggedInAs>");
                }
                if (sb.ToString().IndexOf("[ACTIVEGROUPS]") != -1)
                {
                    sb.Replace("[ACTIVEGROUPS]", "<SKIN:SidebarActiveGroups runat=\"server\" id=\"activegroups1\"></SKIN:SidebarActiveGroups>");
                }
                if (sb.ToString().IndexOf("[SEARCHBAR]") != -1)
                {
                    sb.Replace("[SEARCHBAR]", "<SKIN:SidebarSearch id=\"searchbar1\" runat=\"server\"></SKIN:SidebarSearch>");
                }
            }
            sb.Replace("[PAGEHELP]", "<%=PageHelpLink%>");
            sb.Replace("[CONTEXTHELP]", "<%=PageHelpLink%>");
            sb.Replace("[LOGOUT]", "<%=LogoutLink%>");
            sb.Replace("[DOMAINTITLE]", "<%=DomainTitle%>");
            sb.Replace("[SECTIONTITLE]", "<%=SectionTitle%>");

            // Built from vsPackageID, so this must run in the same request as the upload that
            // filled this Extracted folder.
            string OutputPath = EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads\\" + vsPackageID + "\\Extracted";
            DirectoryInfo di = new DirectoryInfo(OutputPath);
            FixPaths(di, ref sb, skinname, "");

            // This runs after FixPaths, whose replacements already start with <%=VR%>, so only
            // hand-written "~/" paths are affected here.
            sb.Replace("~/", "<%=VR%>");


            return sb.ToString();
        }

        /// <summary>
        /// Replaces every "~/" with the application's virtual path; nothing else in the CSS
        /// changes.
        /// </summary>
        private string ConvertCss(string content, string skinname)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(content);
            string OutputPath = EvbeDex.Web.WebPath.PhysicalSkinPath + "Uploads\\" + vsPackageID + "\\Extracted";
            sb.Replace("~/", EvbeDex.Web.WebPath.VirtualAppPath);
            return sb.ToString();
        }

        /// <summary>
        /// Recursively rewrites references to each file found under di. A double quote directly
        /// followed by the file's relative path, in any case, becomes a quote plus
        /// &lt;%=VR%&gt;Skins/&lt;skinname&gt;/&lt;path&gt;. Example: for Images\logo.gif in skin
        /// "Blue", src="images/logo.gif" becomes src="&lt;%=VR%&gt;Skins/Blue/Images/logo.gif".
        /// References that begin with "./" or another prefix after the quote are not matched.
        /// </summary>
        public void FixPaths(DirectoryInfo di, ref StringBuilder sb, string skinname, string subdirname)
        {
            foreach (FileInfo fi in di.GetFiles())
            {
                string subdir = subdirname;
                if (subdir.Length > 0) { subdir += "/"; }
                // Dots in the file name are escaped so that each one matches only a literal dot;
                // subfolder segments are joined with "/" as they would appear in HTML.
                string re = string.Format("\\\"{0}", subdir + fi.Name.Replace(".", "\\."));
                string replace = string.Format("\"{0}{1}", "<%=VR%>Skins/" + skinname + "/" + subdir, fi.Name);
                System.Text.RegularExpressions.Regex rxp = new System.Text.RegularExpressions.Regex(re, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sb = new StringBuilder(rxp.Replace(sb.ToString(), replace));

            }
            foreach (DirectoryInfo subdi in di.GetDirectories())
            {
                FixPaths(subdi, ref sb, skinname, subdirname.Length == 0 ? subdi.Name : subdirname + "/" + subdi.Name);
            }
        }
	}
}
