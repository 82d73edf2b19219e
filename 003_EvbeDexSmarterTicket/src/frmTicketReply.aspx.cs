/*
 * Lets an agent compose and send an email, either as a reply to an existing ticket or, when the
 * query string has newticket=true, as a brand-new outbound ticket. On the first GET, Page_Load
 * fills the encoding list and the From list and seeds the body with the signature and footer.
 * SetupComposeArea then wires either the rich HTML editor or the plain textbox, and the spell
 * checker, to match Global.Settings.UseNiceBox. Uploaded files are saved to a temp folder and
 * tracked in lstUploaded, which the attachment repeater mirrors. A send-menu choice calls Send,
 * which creates the ticket if needed, builds the MIME mail in SendMessage, records a Reply, moves
 * uploads into attachment storage, sets the ticket state and redirects. The ticket number survives
 * postbacks in view state.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.Data;
using System.Data;
using Com.Keyoti.RapidSpell;
using EvbeDex.SmarterTicket.Skins._controls;
using ComponentArt.Web.UI;
using System.IO;
using System.Collections;
using System.Text;
using System.Globalization;
using EvbeDex.Web;

namespace EvbeDex.SmarterTicket
{
    public partial class frmTicketReply : CustomPage
    {
        protected System.Web.UI.WebControls.TextBox txtSubject; 
        protected System.Web.UI.WebControls.DropDownList lstFrom;
        protected System.Web.UI.WebControls.TextBox txtTo; 
        protected Com.Keyoti.RapidSpell.RapidSpellWebLauncher RapidSpellWebLauncher2;
        protected System.Web.UI.WebControls.Label lblAltMenu;
        protected System.Web.UI.WebControls.TextBox txtBcc;
        /// <summary>
        /// File input read by UploadButton_Click; its posted file is written under Config\Temp with
        /// a generated name.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputFile fiUpload;
        /// <summary>
        /// Working list of attachments kept across postbacks: each item's Text is the client's file
        /// name shown to the agent, and its Value is the full path of the saved temp copy;
        /// ShowFiles, Send and the repeater's remove command all work from it.
        /// </summary>
        protected System.Web.UI.WebControls.ListBox lstUploaded;
        protected System.Web.UI.WebControls.Repeater rpAttachments; 
        protected System.Web.UI.WebControls.TextBox txtCC; 
        protected System.Web.UI.HtmlControls.HtmlTable tblMain;
        protected System.Web.UI.HtmlControls.HtmlTableRow trFrom;
        protected System.Web.UI.WebControls.Label lblFrom;
        protected System.Web.UI.WebControls.DropDownList lstPredefinedResponses;        
        /// <summary>
        /// Rich editor used when Global.Settings.UseNiceBox is on; otherwise SetupComposeArea hides
        /// it and txtBodyPlain carries the body.
        /// </summary>
        protected FreeTextBoxControls.FreeTextBox txtBody;

        protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator IconBarSeparator1;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdAtt;
        protected global::System.Web.UI.WebControls.TextBox txtBodyPlain;
        protected global::EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
        protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator2;
        protected global::EvbeDex.SmarterTicket.UserControls.SkinImage SkinImage1;
        protected global::EvbeDex.Web.Controls.GlobalizedLabel Globalizedlabel6;
        protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton SendButton;
        protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton PopupLastButton;
        protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton UploadButton;
        protected global::System.Web.UI.WebControls.DropDownList TextEncodingDropDown;
        protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator Iconbarseparator3;
        protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton InsertResponsePopupButton;
        /// <summary>
        /// Postback button whose click handler inserts the predefined response whose id has been
        /// placed in PredefResponseID.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button but1;
        /// <summary>
        /// Hidden field that carries the chosen predefined response id to but1_Click as text; it
        /// must parse as a positive integer.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden PredefResponseID;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow predefresprow;
        protected global::EvbeDex.SmarterTicket.UserControls.IconBarSeparator PopupLastButtonSep;
        protected global::EvbeDex.Web.Controls.AutoLabel FromLabel;
        protected global::EvbeDex.Web.Controls.AutoLabel EncodingLabel;
        protected global::EvbeDex.Web.Controls.AutoLabel ToLabel;
        protected global::EvbeDex.Web.Controls.AutoLabel CcLabel;
        protected global::EvbeDex.Web.Controls.AutoLabel BccLabel;
        protected global::EvbeDex.Web.Controls.AutoLabel SubjectLabel;
        protected global::EvbeDex.Web.Controls.AutoLabel AttachmentsLabel;
        protected global::System.Web.UI.HtmlControls.HtmlTable mainframe;
        protected global::EvbeDex.SmarterTicket.UserControls.SkinTextImageButton InsertResponseButton;
        protected global::System.Web.UI.WebControls.Literal QuickLinkBox;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trQuickLinks;
        protected global::System.Web.UI.HtmlControls.HtmlTableCell QuickLinksCell;
        protected global::System.Web.UI.HtmlControls.HtmlTable QuickLinksTable;
        protected global::System.Web.UI.WebControls.Literal JSLiteral;
        /// <summary>
        /// Menu whose item IDs decide how Send finishes (leave open, transfer, close or set
        /// waiting); its ItemSelected event is wired in OnInit.
        /// </summary>
        protected global::EvbeDex.SmarterTicket.Skins._controls.ButtonBarMenu SendMenuControl;

        /// <summary>
        /// Held in view state so the number set on load, or created during Send, survives the
        /// upload and insert-response postbacks; unset reads as an empty string and null is stored
        /// as empty, so callers test Length instead of checking for null.
        /// </summary>
        protected string TicketNumber 
        {
            get
            {
                object oTN = this.ViewState["___TicketNumber"];
                if(oTN != null)
                {
                    return (string)oTN;
                }
                return string.Empty;
            }
            set 
            {
                this.ViewState["___TicketNumber"] = value == null ? string.Empty : value;
            }
        }

        /// <summary>
        /// Describes one From choice and is serialized into each lstFrom item value, so Send can
        /// recover the department id, front-line group and address from the posted selection alone.
        /// </summary>
        private class DepartmentInfo
        {
            public int DepartmentId;
            public int FrontLineGroupId;
            protected string _EmailAddress;
            public string EmailAddress
            {
                get 
                {
                    return this._EmailAddress;
                }
                set
                {
                    // Lowercased with the invariant culture so later comparisons of addresses do
                    // not depend on case or on the server's culture.
                    this._EmailAddress = value.ToLower(CultureInfo.InvariantCulture);
                }
            }

            public DepartmentInfo(int departmentId, int frontLineGroupId, string emailAddress)
            {
                this.DepartmentId = departmentId;
                this.FrontLineGroupId = frontLineGroupId;
                this.EmailAddress = emailAddress;
            }

            public override string ToString()
            {
                // Example: department 4 with front-line group 7 serializes as "4|7|" followed by
                // the lowercased address; FromString reverses this.
                return string.Format("{0}|{1}|{2}", this.DepartmentId, this.FrontLineGroupId, this.EmailAddress);
            }

            public static DepartmentInfo FromString(string s)
            {
                // The split is capped at three parts, so any '|' inside the address stays in the
                // third part; the first two parts must be integers or int.Parse throws, which
                // Send's catch turns into a failure message.
                string[] parts = s.Split(new char[] { '|' }, 3);
                return new DepartmentInfo(int.Parse(parts[0]), int.Parse(parts[1]), parts[2]);
            }

            public static DepartmentInfo FromDepartment(Department dept)
            {
                return new DepartmentInfo(dept.DepartmentID, dept.FrontLineGroupID, dept.EmailAddress);
            }
        }

        public frmTicketReply()
        {
            this.SkinPart = "Standard";
        }

        /// <summary>
        /// Runs on every request. Help page, spell-check setup and the send menu are set each time,
        /// while encodings, From addresses and body seeding happen only on the first GET, so
        /// postbacks keep what the agent typed. lSuccess goes false only for a new ticket with no
        /// usable From address, and it stops the editor from taking focus.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (Request.QueryString["newticket"] == "true")
            {
                // We need some different help for an outbound ticket because questions like group selection and such
                // don't make since for non-administrator types
                if ((UserHelper.CurrentAgent != null) && ((AgentBase)UserHelper.CurrentAgent).IsAdministrator)
                    this.HelpPageID = "OutboundTicket";
                else
                    this.HelpPageID = "OutboundTicket_NonAdmin";
            }

            bool lSuccess = true;

            // Done on postbacks too, before any control event handler of the same request runs.
            SpellCheckHelper.SetupDictionaryControl(this.RapidSpellWebLauncher2);

            // Rebuilt each request so the menu exists and carries its items when its ItemSelected
            // event is raised later in a postback.
            MENU_Functions.BuildTicketSendMenu(this.SendMenuControl.TheMenu, this, "frmTicketReply.aspx");

            if (!IsPostBack)
            {
                // Populate text encoding drop down list
                SortedList encodingnames = new SortedList();                
                // The SortedList is keyed by the localized display name, so the drop-down comes
                // out alphabetical by name; two code pages with the same name would leave only the
                // later one.
                foreach (int codePage in EvbeDex.Common.Text.Encoder.EmailCodePages)
                {
                    // Code pages the encoder reports as unavailable are left out of the list.
                    if (EvbeDex.Common.Text.Encoder.Available(codePage))
                    {
                        string key = "Encoding_" + codePage.ToString(CultureInfo.InvariantCulture);
                        string suffix = "";                        
                        // suffix is always empty here, so the key is just the localized name and
                        // the value is the code page number as text.
                        encodingnames[GlobalString(key) + suffix] = codePage.ToString(CultureInfo.InvariantCulture);
                    }
                }
                TextEncodingDropDown.Items.Clear();
                foreach (string name in encodingnames.Keys)
                {
                    TextEncodingDropDown.Items.Add(new ListItem(name, (string)encodingnames[name]));
                }
                // If the configured default is not one of the listed values, assigning
                // SelectedValue throws, and the hard-coded fallback code page is selected instead.
                try
                {
                    TextEncodingDropDown.SelectedValue = Global.Settings.DB_TextEncoding;
                }
                catch
                {
                    TextEncodingDropDown.SelectedValue = "28591"; // ISO-8859-1
                }

                // The full Agent record is loaded here because the signature and its HTML flag are
                // needed to seed the body.
                Agent agent = Agent.Get(((AgentBase)UserHelper.CurrentAgent).AgentID);
                // Show paragraph insert button only if AgentBase has chosen paragraph signature
                bool showParaInsert = false;
                // The break-mode setting also decides how the seeded body is wrapped below:
                // paragraph tags in paragraph mode, double <br> otherwise.
                if (AgentSetting.GetSetting(((AgentBase)agent).AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode) == "paragraph")
                    showParaInsert = true;

                // Hide for now
                this.PopupLastButton.Visible = false;

                // This is a new ticket
                if (Request.QueryString["newticket"] == "true")
                {
                    // Outbound tickets get their own title and a footer appended after the
                    // signature.
                    this.Title = PageString("TITLE_Outbound");

                    string footerText = PageString("OutboundTicketFooter");

                    // true makes LoadFroms keep only departments that have a front-line group and
                    // working send settings.
                    this.LoadFroms(true);

                    if (Global.Settings.UseNiceBox)
                    {
                        string fSig = agent.Signature;

                        // A plain-text signature has CRLF replaced with <br> so its line breaks
                        // survive in the HTML editor.
                        if (!agent.SignatureIsHtml)
                            fSig = fSig.Replace("\r\n", "<br>");

                        // Example without paragraph mode: an empty signature gives "<br><br>"
                        // followed directly by the footer, because the extra "<br><br>" is added
                        // only when the trimmed signature has text.
                        if (showParaInsert)
                            this.txtBody.Text = "<p>&nbsp;</p>" + fSig + "<p>" + footerText + "</p>";
                        else
                            this.txtBody.Text = "<br><br>" + fSig + (fSig.Trim().Length > 0 ? "<br><br>" : "") + footerText;
                    }
                    else
                    {
                        // Plain-text mode: an HTML signature is converted to text, and blank lines
                        // lead the body so the agent types above the signature.
                        string fSig = agent.Signature;
                        if (agent.SignatureIsHtml)
                            fSig = EvbeDex.Web.HtmlConverter.HtmlToPlainText(fSig);
                        this.txtBodyPlain.Text = "\r\n \r\n \r\n" + fSig.Trim() + (fSig.Trim().Length > 0 ? "\r\n\r\n" : "") + footerText;
                    }

                    // If no valid fromAddresses, show error
                    if (this.lstFrom.Items.Count == 0)
                    {
                        // LoadFroms clears the list when no department qualifies; the form is
                        // hidden and lSuccess goes false, but unlike the reply branch this does
                        // not return, so SetupComposeArea still runs without the focus step.
                        ResultFailure = PageString("ErrorNeedFLG");
                        lSuccess = false;
                        mainframe.Visible = false;
                        tblMain.Visible = false;
                    }
                }
                else
                {
                    // This is a reply...
                    this.LoadFroms(false);

                    // If no froms, display error and leave
                    if (lstFrom.Items.Count == 0)
                    {
                        // A reply needs at least one department with an address; the page returns
                        // before SetupComposeArea, showing only the error.
                        this.ResultFailure = PageString("ErrorEmailRequiredForReply");
                        this.tblMain.Visible = false;
                        this.mainframe.Visible = false;
                        return;
                    }

                    // Get Ticket Number to reply to.
                    this.TicketNumber = Request.QueryString["ticketnum"];
                    LoadTicket();
                }
            }
            // Runs on postbacks as well, so the editor and spell checker are wired on every
            // request; SetFocus is true except in the new-ticket error case.
            SetupComposeArea(lSuccess);
        }

        /// <summary>
        /// The setter swaps the drop-down for a read-only label showing the current selection; it
        /// reads SelectedItem, so lstFrom must already hold items when it is assigned.
        /// </summary>
        protected bool ShowFrom
        {
            get
            {
                return this.lstFrom.Visible;
            }
            set
            {
                this.lstFrom.Visible = value;
                this.lblFrom.Text = this.lstFrom.SelectedItem.Text;
                this.lblFrom.Visible = !value;
            }
        }

        /// <summary>
        /// Picks the editor that matches Global.Settings.UseNiceBox and points the spell checker at
        /// the same client-side field name; both branches must agree, or spell checking targets a
        /// hidden control.
        /// </summary>
        private void SetupComposeArea(bool SetFocus)
        {
            this.InsertResponsePopupButton.ClientSideScriptOnClick = "DoPopupInsertPredefinedResponse()";

            if (Global.Settings.UseNiceBox)
            {
                FreeTextBoxHelper.Setup(this.txtBody);

                this.txtBody.DownLevelCols = 80;
                this.txtBody.DownLevelRows = 14;
                this.txtBody.Visible = true;

                // In rich mode focus is not set through AutoFocusControl; the script below does it
                // instead, because the editor's client API only exists after window load.
                AutoFocusControl = "";
                if (SetFocus)
                {
                    // The interval is cleared on its first tick, so focus is set once, 50 ms after
                    // load, after resizeEditor has run.
                    RegisterClientScriptBlock("focusarea", "<script language=javascript>\r\n<!--\r\nvar timerID = null;function SetFTBFocus() { clearInterval(timerID); FTB_API['txtBody'].Focus(); }\r\nwindow.onload = function() { resizeEditor(); timerID = window.setInterval(SetFTBFocus, 50); }\r\n//-->\r\n</script>");
                }
                else
                {
                    RegisterClientScriptBlock("focusarea", "<script language=javascript>\r\n<!--\r\nwindow.onload = function() { resizeEditor(); }\r\n//-->\r\n</script>");
                }

                // These client names must match the rendered form and field ids; IgnoreXML is true
                // here so HTML tags are not spell-checked, and false in the plain branch.
                this.RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBody";
                this.RapidSpellWebLauncher2.TextComponentInterface = TextComponentInterfaceType.FreeTextBoxControl1BodyHTML;
                this.RapidSpellWebLauncher2.IgnoreXML = true;
            }
            else
            {
                if (SetFocus)
                    AutoFocusControl = "txtBodyPlain";

                this.RapidSpellWebLauncher2.TextComponentName = "frmMain.txtBodyPlain";
                this.RapidSpellWebLauncher2.TextComponentInterface = TextComponentInterfaceType.HtmlTextBoxControl;
                this.RapidSpellWebLauncher2.IgnoreXML = false;
                // Hiding the rich editor lets PreRender show txtBodyPlain, because it always makes
                // the two visibilities opposite.
                this.txtBody.Visible = false;
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Handlers are attached before base.OnInit so they are in place before the control events
        /// of a postback are raised.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();

            // The live handler for the send menu is SendMenu_ItemSelected_1; the empty
            // SendMenu_ItemSelected is not attached here.
            this.SendMenuControl.TheMenu.ItemSelected += new ComponentArt.Web.UI.Menu.ItemSelectedEventHandler(this.SendMenu_ItemSelected_1);

            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // Added by developer      
            this.UploadButton.Click += new System.EventHandler(this.UploadButton_Click);            
            this.rpAttachments.ItemCommand += new System.Web.UI.WebControls.RepeaterCommandEventHandler(this.rpAttachments_ItemCommand_1);
            this.but1.Click += new System.EventHandler(this.but1_Click);         
            this.TipText = "<font color=red>[BLANK RESOURCE]</font>";
            this.Title = "<font color=red>[BLANK RESOURCE]</font>";

            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new EventHandler(this.frmTicketReply_PreRender);            
        }
        #endregion

        /// <summary>
        /// The new ticket is created as "open". It's up to the calling method to check for nothing being selected and cancel if needed.
        /// </summary>
        private static string CreateNewTicket(string subject, string fromAddress, int groupId, int agentId)
        {
            // A single timestamp feeds both the generated ticket number and OpenDate, so the two
            // agree.
            DateTime now = DateTime.Now;
            string ticketNumber = Ticket.GenerateTicketNumber(now);

            Ticket t = new Ticket();
            t.TicketNumber = ticketNumber;
            t.Subject = subject;
            t.IsOpen = true;
            t.OpenDate = now;
            t.FromAddress = fromAddress;
            // Send fills in a response time only when the ticket reads back 0; the -1 stored here
            // is a different value, so that step does not fire on it.
            t.ResponseTime_Sec = -1;
            // Saved first so the ticket exists under its number before it is assigned by number
            // below.
            t.Save();

            Data.Ticket.AssignTicketNoAlert(ticketNumber, agentId, groupId, Data.Ticket.BoolOption.True, Data.Ticket.BoolOption.True);

            // Reloaded after the assignment so the second Save starts from the stored state the
            // assignment produced rather than the in-memory copy from before it.
            t.Load(t.TicketNumber);
            // Record the creating agent and the "from" group as the originals so the ticket
            // is registered as a new issue when the agent hits the resolution screen
            if (agentId != 0)
                t.OriginalAgentID = agentId;
            // An agentId of 0 leaves OriginalAgentID as loaded, while the group is always
            // recorded.
            t.OriginalGroupID = groupId;
            t.Save();

            return t.TicketNumber;
        }

        /// <summary>
        /// Rebuilds lstFrom from the departments of the current agent, with a "none" placeholder
        /// first and DepartmentInfo strings as values; Page_Load reads an empty list as the sign
        /// that no From address can be used.
        /// </summary>
        private void LoadFroms(bool newTicket)
        {
            this.lstFrom.Items.Clear();
            this.lstFrom.Items.Add(new ListItem(PageString("ChooseFromAddress"), "none"));
            foreach (Department dept in Department.GetByAgentId(((AgentBase)UserHelper.CurrentAgent).AgentID))
            {
                // Departments without an email address are skipped in both reply and new-ticket
                // mode.
                if (dept.EmailAddress.Trim().Length > 0)
                {
                    // If a new ticket and a department doesn't support this, then don't add it as an option
                    if (newTicket && dept.FrontLineGroupID <= 0)
                        continue;
                    
                    // If a new ticket, and the department settings are not setup to send mail, don't allow it to be selected
                    if (Request.QueryString["newticket"] == "true" &&
                        !(dept.EmailAddress.Trim().Length > 0 && dept.EmailServer.Trim().Length > 0 && (!dept.UseSmtpAuth || (dept.EmailPassword.Trim().Length > 0 && dept.EmailUserName.Trim().Length > 0))))
                            continue;

                    this.lstFrom.Items.Add(new ListItem(string.Format("{0} ({1})", dept.DepartmentName, dept.EmailAddress), 
                        DepartmentInfo.FromDepartment(dept).ToString()));
                }
            }
            // Exactly one real department: the placeholder is dropped and that department is
            // preselected. Example: placeholder plus one department gives 2 items, leaving 1
            // selected item, so Send never sees "none".
            if (lstFrom.Items.Count == 2)
            {
                lstFrom.Items.RemoveAt(0);
                lstFrom.SelectedIndex = 0;
            }

            // If there was nothing added, remove the value to show that nothing is available
            if (lstFrom.Items.Count == 1 && lstFrom.Items[0].Value == "none")
                lstFrom.Items.Clear();
        }

        /// <summary>
        /// Builds the related-links bar for a ticket. The bar is highlighted and the matching
        /// labels are made bold when a note or resolution has text, and it ends with links that
        /// search other tickets by the customer's address and domain.
        /// </summary>
        private void LoadQuickLinks(Ticket tick)
        {             
            string sHistory = PageString("History");
            string sNotes = PageString("Notes");
            string sResolutions = PageString("Resolutions");
            string sTransferNotes = PageString("TransferNotes");

            EvbeDex.SmarterTicket.Data.TicketLog.GetByTicket(this.TicketNumber);

            QuickLinksCell.Attributes["class"] = "innerpagedatagridareabottomborderwhite";
            QuickLinksTable.Attributes["class"] = "settingscontentminibar";

            // Any exception while fetching the note or resolution leaves its flag false, so the
            // bar simply stays unhighlighted.
            bool noteExists = false;
            bool resExists = false;
            try
            {
                TicketNote tn = TicketNote.Get(this.TicketNumber);
                if (tn.NoteText.Trim().Length > 0)
                    noteExists = true;
            } 
            catch (Exception) {}
            try
            {
                TicketResolution tr = TicketResolution.Get(TicketNumber);
                if (tr.ResolutionText.Trim().Length > 0)
                    resExists = true;
            } 
            catch (Exception) {}

            if (noteExists || resExists)
            {
                if (noteExists)
                    sNotes = "<b>" + sNotes + "</b>";
                if (resExists)
                    sResolutions = "<b>" + sResolutions + "</b>";

                // Highlight is shown by swapping both CSS classes, from the plain ones set above
                // to the highlighted ones.
                QuickLinksCell.Attributes["class"] = "innerpagedatagridareabottomborder";
                QuickLinksTable.Attributes["class"] = "settingscontenthilight";
            }
            
            // Parsed without throwing; the result may be null or empty, which switches the search
            // label to the similar-tickets wording.
            string email = EvbeDex.Common.Text.EmailParser.GetEmailAddressNoEx(tick.FromAddress);
            string showCustText = PageString("ShowCustomerTickets");
            if(email == null || email.Trim().Length == 0)
                showCustText = PageString("SimilarTickets");

            // Argument order differs from output order: {2} notes, {3} resolutions, {1} history
            // and {5} transfer notes appear in that sequence, and {4}, the ticket number, is
            // passed to each script call.
            QuickLinkBox.Text = string.Format("{0}: [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenNotes('{4}')\">{2}</a>]   [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenResolutions('{4}')\">{3}</a>]   [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenHistory('{4}')\">{1}</a>]   [<a class=quickbarlink href=\"javascript:SidebarLinksScriptsOpenTransferNotes('{4}')\">{5}</a>] ", 
                                        PageString("RelatedLinks"), sHistory, sNotes, sResolutions, TicketNumber, sTransferNotes);
            // The address is URL-encoded for the query string and then HTML-encoded because it
            // sits inside an href attribute.
            QuickLinkBox.Text += string.Format("  [<a class=quickbarlink target=_blank href=\"frmTickets.aspx?mode=esearch&sort=ElapsedTimeSeconds&email={0}\">{1}</a>] ", Encode(System.Web.HttpUtility.UrlEncode(email)), showCustText);

            // The domain search uses the '@' and everything after it as the email term; any
            // exception while building it just omits that link.
            if (email != null && email.Length > 0 && email.IndexOf("@") != -1)
            {
                try
                {
                    QuickLinkBox.Text += string.Format("  [<a class=quickbarlink target=_blank href=\"frmTickets.aspx?mode=esearch&sort=ElapsedTimeSeconds&email={0}\">{1}</a>] ", Encode(System.Web.HttpUtility.UrlEncode(email.Substring(email.IndexOf("@")))), PageString("ShowDomainsTickets"));
                }
                catch { }
            }
        }

        /// <summary>
        /// HTML-encodes text before it is placed in markup or an attribute value.
        /// </summary>
        private static string Encode(string text)
        {
            return System.Web.HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// True only when the path normalizes to a location inside the application's Config\Temp
        /// folder, where UploadButton_Click writes files. GetFullPath resolves any ".." before the
        /// prefix test, and the trailing separator stops a sibling folder such as Temp2 from
        /// matching. Null, empty or invalid paths give false.
        /// </summary>
        private static bool IsUploadedFilePath(string path)
        {
            if (path == null || path.Length == 0)
                return false;
            try
            {
                string baseDir = Path.GetFullPath(WebPath.PhysicalAppPath + @"Config\Temp\");
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rebinds the attachment repeater from lstUploaded on each call, one row per item with the
        /// localized remove text; the cell is centred when the list is empty and top-aligned
        /// otherwise.
        /// </summary>
        private void ShowFiles()
        {
            if (lstUploaded.Items.Count == 0)
                tdAtt.VAlign = "center";
            else
                tdAtt.VAlign = "top";

            DataTable dt = new DataTable();
            dt.Columns.Add("RemoveText");
            dt.Columns.Add("Text");
            foreach (ListItem li in lstUploaded.Items)
            {
                DataRow dr = dt.NewRow();
                dr["RemoveText"] = PageString("remove");
                dr["Text"] = li.Text;
                dt.Rows.Add(dr);
            }
            rpAttachments.DataSource = dt;
            rpAttachments.DataBind();
        }

        private string GetEmails(string toText)
        {
            return GetEmails(toText, string.Empty);
        }
        /// <summary>
        /// Normalizes free-form recipient text into a comma-separated list of angle-bracketed
        /// addresses. Example: a quoted display name followed by an address in brackets, then ";"
        /// and a second address, becomes "&lt;first&gt;,&lt;second&gt;". Tokens without '@' or
        /// failing VerifyEmail are dropped, duplicates are kept, and blank input gives an empty
        /// string.
        /// </summary>
        private string GetEmails(string toText, string excludeAddress)
        {
            // The one-argument overload passes an empty string, which no token containing '@' can
            // equal, so nothing is excluded.
            excludeAddress = excludeAddress.ToLower(CultureInfo.InvariantCulture);

            // Brackets, quotes, commas and semicolons become spaces so the split leaves bare
            // tokens; empty tokens fail the '@' test and are skipped.
            toText = toText.Replace('<', ' ').Replace('>', ' ').Replace(',', ' ').Replace(';', ' ').Replace('"', ' ');

            string[] parts = toText.Split(new char[] { ' ' });
            ArrayList addresses = new ArrayList();
            foreach (string str in parts)
            {
                if (str.IndexOf('@') > -1 && EvbeDex.Common.Parser.VerifyEmail(str) &&
                    str.ToLower(CultureInfo.InvariantCulture) != excludeAddress)
                {
                    addresses.Add(str);
                }
            }

            StringBuilder sb = new StringBuilder();
            foreach (string address in addresses)
            {
                if (sb.Length != 0)
                    sb.Append(',');
                sb.AppendFormat("<{0}>", address);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Splits on the same delimiters as GetEmails but keeps any token containing '@', without
        /// validation, and returns them as an array in input order.
        /// </summary>
        private string[] ParseAddresses(string emails)
        {
            ArrayList al = new ArrayList();
            string[] addrs = emails.Replace(',', ' ').Replace(';', ' ').Replace("\"", " ").Replace('<', ' ').Replace('>', ' ').Split(' ');
            foreach (string addr in addrs)
            {
                if (addr.IndexOf("@") != -1)
                    al.Add(addr);
            }
            // "".GetType() is typeof(string), so the ArrayList is converted to a string[] that the
            // cast accepts.
            return (string[])al.ToArray("".GetType());
        }

        /// <summary>
        /// Builds one MIME message and sends it through the department. HTML bodies become
        /// multipart/alternative with a plain part and an HTML part; plain bodies with attachments
        /// become multipart/mixed with one text part; otherwise a single text/plain message is
        /// used. Attachments are added to whichever of these was built.
        /// </summary>
        private void SendMessage(Department dept, string emailsTo, string emailsCC, string emailsBCC, bool isHTML, string subject, string body, 
            string[] attachments, string[] attachmentNames, int encodingCodeBase)
        {
            string textOnly = string.Empty;            

            // convert body to plain text with correct line breaks
            EvbeDex.Common.Text.EncodedResult textResult = null;
            EvbeDex.Common.Text.EncodedResult htmlResult = null;

            // Null arrays become empty so the Length test and the attachment loop below work
            // without null checks.
            if (attachments == null)
                attachments = new string[0];
            if (attachmentNames == null)
                attachmentNames = new string[0];

            try
            {
                if (isHTML)
                {
                    // workaround: quoted printable encoding fails for already-encoded characters (specifically ">" on Exchange)
                    // so we encode the answer as HTML and plain text

                    // apply our base stylesheet
                    if (this.Session["CurrentStyleSheetDef"] != null && this.Session["CurrentStyleSheetDef"].ToString() != "")
                        body = this.Session["CurrentStyleSheetDef"] + body;
                    // The plain alternative is derived from the HTML after the session stylesheet
                    // has been prefixed, so both parts start from the same body.
                    textOnly = HtmlConverter.HtmlToPlainText(body);
                }
                else
                {
                    // Plain mode: the body is used as typed, and only the text part is built.
                    textOnly = body;
                }                

                // encode plain text                
                textResult = EvbeDex.Common.Text.Encoder.EncodeBodyString(textOnly, encodingCodeBase);
                textOnly = textResult.text;

                // encode HTML
                if (isHTML)
                {
                    htmlResult = EvbeDex.Common.Text.Encoder.EncodeBodyString(body, encodingCodeBase);
                    body = htmlResult.text;
                }

                // send email
                Abderaware.Net.Mime.Message msg;
                if (isHTML)
                {
                    // multipart/alternative message
                    msg = new Abderaware.Net.Mime.Message("multipart", "alternative");

                    // plain text
                    Abderaware.Net.Mime.Part textpart = new Abderaware.Net.Mime.Part("text", "plain");
                    textpart.Body = textOnly;
                    // The charset parameter is removed before it is added so the part carries only
                    // the one from the encoder.
                    textpart.ContentSubtypeParameters.Remove("charset");
                    textpart.ContentSubtypeParameters.Add("charset", textResult.encoding.BodyName);
                    textpart.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding", 
                        textResult.transferEncoding == EvbeDex.Common.Text.EncodedResult.TransferEncodings.Quoted ? "quoted-printable" : "7bit");
                    msg.Parts.Add(textpart);

                    // html
                    Abderaware.Net.Mime.Part htmlpart = new Abderaware.Net.Mime.Part("text", "html");
                    htmlpart.Body = body;
                    htmlpart.ContentSubtypeParameters.Remove("charset");
                    htmlpart.ContentSubtypeParameters.Add("charset", htmlResult.encoding.BodyName);
                    htmlpart.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding",
                        htmlResult.transferEncoding == EvbeDex.Common.Text.EncodedResult.TransferEncodings.Quoted ? "quoted-printable" : "7bit");                    
                    msg.Parts.Add(htmlpart);
                }
                else if (attachments.Length > 0)
                {
                    // some attachments - multipart/mixed and plain text part
                    msg = new Abderaware.Net.Mime.Message("multipart", "mixed");

                    // plain text part
                    Abderaware.Net.Mime.Part textpart = new Abderaware.Net.Mime.Part("text", "plain");
                    textpart.Body = textOnly;
                    textpart.ContentSubtypeParameters.Remove("charset");
                    textpart.ContentSubtypeParameters.Add("charset", textResult.encoding.BodyName);                    
                    textpart.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding", 
                        textResult.transferEncoding == EvbeDex.Common.Text.EncodedResult.TransferEncodings.Quoted ? "quoted-printable" : "7bit");
                    msg.Parts.Add(textpart);
                }
                else
                {
                    // no attachments and no html - single plain text part
                    msg = new Abderaware.Net.Mime.Message("text", "plain");
                    msg.Body = textOnly;
                    msg.ContentSubtypeParameters.Remove("charset");
                    msg.ContentSubtypeParameters.Add("charset", textResult.encoding.BodyName);
                    msg.Headers["Content-Transfer-Encoding"] = new Abderaware.Net.Mime.Header("Content-Transfer-Encoding", 
                        textResult.transferEncoding == EvbeDex.Common.Text.EncodedResult.TransferEncodings.Quoted ? "quoted-printable" : "7bit");
                }

                // headers with MIME-encoded words                
                EvbeDex.Common.Text.EncodedResult subjectResult = EvbeDex.Common.Text.Encoder.EncodeHeaderString(subject, encodingCodeBase, "Subject: ");
                msg.Subject = subjectResult.text;
                // The department's friendly name is header-encoded separately so it can be placed
                // inside the quoted display name of From and Reply-To.
                EvbeDex.Common.Text.EncodedResult fromResult = EvbeDex.Common.Text.Encoder.EncodeHeaderString(dept.EmailFriendlyName, encodingCodeBase, "From: \"", false);

                // From shows the department name plus the agent's real name, joined by " - " only
                // when that name is not blank; Reply-To uses the department name alone, so replies
                // go back to the department address.
                msg.From = EvbeDex.Utility.StringUtilities.ToFriendlyEmail(dept.EmailAddress, fromResult.text, UserHelper.CurrentAgent.RealName, (UserHelper.CurrentAgent.RealName.Trim().Length > 0 ? " - " : ""));
                msg.ReplyTo = EvbeDex.Utility.StringUtilities.ToFriendlyEmail(dept.EmailAddress, fromResult.text);

                // same addresses for To, CC, BCC - just convert to (name@address) format
                msg.To = this.GetEmails(emailsTo);
                msg.CC = this.GetEmails(emailsCC);
                msg.BCC = this.GetEmails(emailsBCC);
                msg.Date = Abderaware.Net.Mime.Rfc822DateTime.ToString(DateTime.Now);

                // generate Message-ID header
                string emailDomain = "@smarterticket.example.com"; // when unknown - default is ok, as long as it's unique
                // If resolving the department address fails for any reason, the suffix becomes
                // empty and the Message-ID is a bare GUID.
                try
                {
                    emailDomain = EvbeDex.SmarterTicket.HelperClasses.MailHelper.GetEmailAddress(dept.EmailAddress);
                    emailDomain = emailDomain.Substring(emailDomain.IndexOf("@"));
                }
                catch { emailDomain = ""; }
                Abderaware.Net.Mime.Header messageIDHeader = new Abderaware.Net.Mime.Header();
                messageIDHeader.Name = "Message-ID";
                // Example shape: "<" + 32 hex digits (the GUID without dashes) + "@" + department
                // domain + ">".
                messageIDHeader.Value = string.Format("<{0}{1}>", System.Guid.NewGuid().ToString().Replace("-", ""), emailDomain);
                msg.Headers.Add(messageIDHeader);
                
                // attachments
                for (int i = 0; i < attachments.Length; i++)
                {
                    // attachments[i] is paired with attachmentNames[i], so both arrays must have
                    // the same length; Send fills them in step.
                    msg.AttachFile(attachments[i], attachmentNames[i]);
                }

                // send
                MailHelper.SendDepartmentMail(dept, msg);
                // Disposed only after a successful send; if anything throws, the exception goes to
                // the caller.
                msg.Dispose();
                msg = null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Performs one send for a menu choice. It validates the From choice, creates the ticket
        /// for outbound mode, builds the body, sends, updates stats, log and Reply, stores
        /// attachments, sets the ticket state and redirects. Any failure other than the redirect's
        /// thread abort becomes a readable ResultFailure message.
        /// </summary>
        private void Send(bool autoClose, bool autoSetWaiting, string sendtype)
        {
            try
            {
                // Get From Address user selected
                if (lstFrom.SelectedValue == "none")
                {
                    ResultFailure = PageString("ErrorSelectFrom");
                    return;
                }

                // The drop-down value is the DepartmentInfo string written by LoadFroms, so a
                // posted value that does not parse throws into the catch below.
                DepartmentInfo fromInfo = DepartmentInfo.FromString(lstFrom.SelectedValue);
                string fromAddress = fromInfo.EmailAddress;
                if (fromAddress.Trim().Length == 0)
                {
                    ResultFailure = PageString("ErrorInvalidFromAddress");
                    return;
                }

                if (Request.QueryString["newticket"] == "true")
                {
                    // Create a new ticket, then allow second-half of this to flow through
                    int groupid = fromInfo.FrontLineGroupId;
                    // The ticket is created before sending so its number can go into the subject;
                    // the raw To text becomes the ticket's from address, and the department's
                    // front-line group becomes its group.
                    TicketNumber = CreateNewTicket(txtSubject.Text, txtTo.Text, groupid, ((AgentBase)UserHelper.CurrentAgent).AgentID);

                    // Set subject now that it has a ticket ID
                    txtSubject.Text = string.Format("[{0}] {1}", TicketNumber, txtSubject.Text.Trim());
                }
                
                Department dept = Department.Get(fromInfo.DepartmentId);

                // Setup info for attachments
                ArrayList attachmentPaths = new ArrayList();
                ArrayList attachmentNames = new ArrayList();
                foreach (ListItem li in lstUploaded.Items)
                {
                    // Only items whose path lies inside the temp upload folder are attached; the
                    // same filter is applied again when the files are moved below.
                    if (!IsUploadedFilePath(li.Value))
                        continue;
                    attachmentPaths.Add(li.Value);
                    attachmentNames.Add(li.Text);
                }

                string bodyData = "";
                if (!Global.Settings.UseNiceBox)
                {
                    // Plaintext body
                    bodyData = txtBodyPlain.Text.Trim();
                }
                else
                {
                    // HTML Body w/ inline images
                    bodyData = txtBody.Text.Trim();

                    // DEFAULT STYLESHEET KEEP UP TO DATE
                    int pos = bodyData.IndexOf("<FONT face=\"Tahoma, Arial, Sans-Serif\" size=2>\r\n<HR align=center width=\"100%\" SIZE=2>");
                    if (pos != -1)
                    {
                        bodyData = DefaultFTBStyleSheet.GetDivBlock() + bodyData.Insert(pos, "</font>");
                    }
                    else
                    {
                        bodyData = DefaultFTBStyleSheet.GetDivBlock() + txtBody.Text.Trim() + "</font>";
                    }
                }

                // Monitoring setup
                string bccData = this.txtBcc.Text.Trim();
                Agent a = Agent.Get(((AgentBase)UserHelper.CurrentAgent).AgentID);
                // The monitor address is put ahead of the agent's BCC with "; ", which GetEmails
                // treats as a separator; an empty BCC box leaves only the monitor address.
                if (a.MonitorEnabled)
                    bccData = a.MonitorEmailAddress + "; " + bccData;

                // workaround for TextEncodingDropDown setting lost issue
                int textEncoding = int.Parse(TextEncodingDropDown.SelectedValue);

                // Send the message
                SendMessage(dept, txtTo.Text, txtCC.Text.Trim(), bccData, !txtBodyPlain.Visible,
                            txtSubject.Text, bodyData, (string[])attachmentPaths.ToArray(typeof(string)), (string[])attachmentNames.ToArray(typeof(string)), textEncoding);

                // Update statistics
                Ticket tt = Ticket.Get(TicketNumber);
                MicroStats.Tick_OutgoingMessages(tt.GroupID, tt.AgentID, tt.TicketID);

                // Log replying to ticket
                TicketLog.AddEntry(TicketNumber, "email out", string.Format("Reply sent to {0} from agent '{1}'", txtTo.Text, ((AgentBase)a).UserName));

                // Create reply item
                Reply reply = new Reply();
                reply.AgentID = ((AgentBase)a).AgentID;
                reply.ReceiveTime = DateTime.Now;
                reply.Subject = txtSubject.Text;
                if (!Global.Settings.UseNiceBox)
                    reply.BodyText = bodyData;
                else
                    reply.BodyHtml = bodyData;
                // Outbound replies store placeholder text instead of raw MIME content.
                reply.FullMimeDecoded = PageString("NoRawContentOnOutbound");
                reply.ToAddress = txtTo.Text;                
                // CC addresses are appended to the stored To address after "; " so the Reply
                // record lists everyone it was sent to.
                if(txtCC.Text.Trim().Length > 0)
                    reply.ToAddress = reply.ToAddress + "; " + txtCC.Text;
                reply.FromAddress = fromAddress;
                reply.ToCustomer = true;
                reply.TicketNumber = TicketNumber;
                reply.Save();

                // Update ticket response time if not filled out (should be 0)
                if (tt.ResponseTime_Sec == 0)
                {
                    // Example: opened at 10:00:00 and first answered at 10:05:00 gives 300
                    // seconds; later replies find a nonzero value and leave it alone.
                    tt.ResponseTime_Sec = (int)(DateTime.Now - tt.OpenDate).TotalSeconds;
                    tt.Save();
                }

                // Copy uploads to attachments
                foreach (ListItem li in this.lstUploaded.Items)
                {
                    if (!IsUploadedFilePath(li.Value))
                        continue;
                    try
                    {
                        // The attachment record is saved first so the storage path can be worked
                        // out from it; the temp file is then moved there, and a failure on one
                        // file is swallowed and the rest are still processed.
                        Attachment a1 = new Attachment();
                        a1.RenderFileNamePrefix();
                        a1.ReplyID = reply.ReplyID;
                        a1.FileName = li.Text;
                        a1.Save();
                        FileInfo fileInfo = new FileInfo(li.Value);
                        fileInfo.MoveTo(EvbeDex.SmarterTicket.HelperClasses.AttachmentStore.GetFullAttachmentPath(a1));
                    }
                    catch { }
                }

                // Exactly one state change runs: close when autoClose is set, else waiting when
                // autoSetWaiting is set, else open.
                if (autoClose)
                {
                    // Close the ticket and remember to redirect back to the trusted page
                    EvbeDex.SmarterTicket.Data.Ticket.CloseTicketNow(UserHelper.CurrentAgent, TicketNumber, true);
                }
                else
                {
                    if (autoSetWaiting)
                    {
                        EvbeDex.SmarterTicket.Data.Ticket.SetToWaitNow(TicketNumber, true);
                    }
                    else
                    {
                        EvbeDex.SmarterTicket.Data.Ticket.OpenTicketNow(TicketNumber);
                    }
                }

                if (sendtype == "sendandtransfer")
                {
                    // Response.Redirect ends the request by throwing ThreadAbortException, which
                    // the empty catch below absorbs so a finished send is not reported as a
                    // failure.
                    Response.Redirect("frmTransferTicket.aspx?mode=" + Request.QueryString["mode"] + "&ticketnum=" + TicketNumber);
                }
                else
                {
                    if (autoClose || autoSetWaiting)
                    {
                        Response.Redirect("frmTickets.aspx?mode=" + Request.QueryString["mode"]);
                    }
                    else
                    {
                        Response.Redirect("frmViewTicket.aspx?mode=" + Request.QueryString["mode"] + "&ticketnum=" + TicketNumber);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // For the mail-server failure wrapped in an HttpException, the message is narrowed
                // to the text after "The server response was:". That text is cut at the first line
                // break; when there is none, the text after the first ':' that follows the COM
                // exception marker is used instead, again cut at the line break.
                string msg = ex.Message;

                // Attempt to get the code out of the "Server Error" if possible
                if (ex is System.Web.HttpException && ex.Message == "Could not access 'CDO.Message' object.")
                {
                    string mfind = "The server response was:";
                    int idx = ex.ToString().IndexOf(mfind);
                    if (idx > -1)
                    {
                        msg = ex.ToString().Substring(idx + mfind.Length).Trim();
                        idx = msg.IndexOf("\r\n");
                        if (idx > -1)
                            msg = msg.Substring(0, idx);
                        else
                        {
                            mfind = "System.Runtime.InteropServices.COMException (";
                            idx = ex.ToString().IndexOf(mfind);
                            if (idx > -1)
                            {
                                idx = ex.ToString().IndexOf(":", idx);
                                msg = ex.ToString().Substring(idx + 1).Trim();
                                idx = msg.IndexOf("\r\n");
                                if (idx > -1)
                                    msg = msg.Substring(0, idx);
                            }
                        }
                    }
                }

                // The wording differs for a reply and for a send with no ticket number; CC details
                // are added only when a ticket number exists, and BCC details show the typed BCC
                // text without the monitor address.
                string sError = string.Format(PageString("ErrorFailedToSendReply"), TicketNumber, txtTo.Text);
                if(TicketNumber.Length == 0)
                    sError = string.Format(PageString("ErrorFailedToSend"), txtTo.Text);
                if (TicketNumber.Length > 0 && txtCC.Text.Trim().Length > 0)
                    sError += string.Format(PageString("ErrorFailedToSendCC"), txtCC.Text);
                if (txtBcc.Text.Trim().Length > 0)
                    sError += string.Format(PageString("ErrorFailedToSendBCC"), this.txtBcc.Text);

                EvbeDex.SmarterTicket.HelperClasses.ProblemHandler.ReportProblem(ex, sError, true, false);
                // The extracted message is HTML-encoded before it is shown.
                ResultFailure = string.Format(PageString("ErrorFailedToSendOuterMsg"), System.Web.HttpUtility.HtmlEncode(msg));
            }
        }

        #region Event Handlers
        private void frmTicketReply_PreRender(object sender, EventArgs e)
        {
            // Fixup divider
            this.txtBodyPlain.Visible = !this.txtBody.Visible;
            // The separator shows only when both the popup button and the send menu are visible;
            // Page_Load hides the popup button on first load.
            this.PopupLastButtonSep.Visible = this.PopupLastButton.Visible && this.SendMenuControl.TheMenu.Visible;
        }

        /// <summary>
        /// Saves one upload to the temp folder and adds it to lstUploaded. Empty files and names
        /// already in the list (compared case-insensitively) are rejected; a failed save deletes
        /// any partial file.
        /// </summary>
        private void UploadButton_Click(object sender, System.EventArgs e)
        {
            string targetFilePath = string.Empty; // necessary for the catch statement

            try
            {
                // GetFileName drops any directory part in the client-supplied name, so only the
                // bare name is shown and compared.
                string uploadFileName = Path.GetFileName(fiUpload.PostedFile.FileName);
                // The saved file is named "att_" plus a 32-hex-digit GUID plus the original
                // extension, so two uploads never collide on disk; the client name is kept only as
                // the list item's text.
                targetFilePath = WebPath.PhysicalAppPath + @"Config\Temp\att_" + Guid.NewGuid().ToString("n") + Path.GetExtension(uploadFileName);

                // Not allowing 0 length files here...
                if (fiUpload.PostedFile.ContentLength == 0)
                {
                    ResultFailure = PageString("ErrorZeroLengthFile");
                    return;
                }

                // Make sure file is unique
                bool bExists = false;
                // Names must stay unique because the repeater's remove command finds the item by
                // its Text.
                foreach (ListItem li in lstUploaded.Items)
                    if (li.Text.ToLower(CultureInfo.InvariantCulture) == uploadFileName.ToLower(CultureInfo.InvariantCulture))
                        bExists = true;
                if (bExists)
                {
                    ResultFailure = PageString("ErrorFileAlreadyAttached");
                    return;
                }

                // Save file to temp directory
                fiUpload.PostedFile.SaveAs(targetFilePath);

                // Add file to list
                lstUploaded.Items.Add(new ListItem(uploadFileName, targetFilePath));
            }
            catch (Exception ex)
            {
                EvbeDex.SmarterTicket.HelperClasses.ProblemHandler.ReportProblem(ex, "Failed to upload attachment", true, false);
                ResultFailure = string.Format(PageString("ErrorFailedToUpload"), ex.Message);
                if (targetFilePath.Length > 0)
                {
                    try
                    {
                        System.IO.File.Delete(targetFilePath);
                    }
                    catch { }
                }
            }

            // Reached after a successful save or after the catch; the early returns above exit
            // before this rebind.
            ShowFiles();
        }

        private void SendMenu_ItemSelected(object sender, ComponentArt.Web.UI.MenuItemEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Maps the chosen menu item ID onto Send's flags: "Send" and "SendMarkWaiting" both send
        /// and set waiting, "SendMarkClosed" closes, and the other two leave the ticket open. An
        /// unknown ID does nothing, and exceptions that escape Send are reported here.
        /// </summary>
        private void SendMenu_ItemSelected_1(object sender, ComponentArt.Web.UI.MenuItemEventArgs e)
        {
            try
            {
                // Get From Address user selected
                if (lstFrom.SelectedValue == "none")
                {
                    ResultFailure = PageString("ErrorSelectFrom");
                    return;
                }

                switch (e.Item.ID)
                {
                    case "SendLeaveOpen":
                        Send(false, false, "send");
                        break;
                    case "SendTransfer":
                        Send(false, false, "sendandtransfer");
                        break;
                    case "SendMarkClosed":
                        Send(true, false, "sendandclose");
                        break;
                    case "Send":
                    case "SendMarkWaiting":
                        Send(false, true, "sendwaiting");
                        break;
                }
            }
            catch (Exception ex)
            {
                ProblemHandler.ReportProblem(ex, "Failed to send a reply", true, false);
                this.ResultFailure = string.Format(PageString("ErrorFailedToSendOuterMsg"), ex.Message);
            }
        }

        /// <summary>
        /// Inserts the selected predefined response above the current body. An empty id, a
        /// non-numeric id or an id of 0 or below ends with the same loading error.
        /// </summary>
        private void but1_Click(object sender, EventArgs e)
        {
            string tsPredefResponseID = PredefResponseID.Value;
            bool bSucceeded = false;
            if (tsPredefResponseID != null && tsPredefResponseID.Length > 0)
            {
                int iPDRID = -1;
                try
                {
                    iPDRID = int.Parse(tsPredefResponseID);
                }
                catch
                {
                    this.ResultFailure = PageString("ErrorLoadingResponse");
                    return;
                }
                if (iPDRID > 0)
                {
                    bSucceeded = true;
                    PredefinedResponse response = PredefinedResponse.Get(iPDRID);

                    // Adding to the top because this is typically a reply to a customer
                    if (Global.Settings.UseNiceBox)
                    {
                        // Despite the name, fSig holds the agent's break mode; "paragraph" makes
                        // JoinParts join with paragraph markup.
                        string fSig = AgentSetting.GetSetting(((AgentBase)UserHelper.CurrentAgent).AgentID, AgentSetting.AgentSettingKeys.HTMLBreakMode);
                        // In rich mode a plain-text response is HTML-encoded and its CRLFs become
                        // "<br>\r\n" before joining, so its markup characters show as text.
                        if (response.IsHtml)
                            txtBody.Text = HtmlConverter.JoinParts(response.BodyText, txtBody.Text, true, fSig == "paragraph", "");
                        else
                            txtBody.Text = HtmlConverter.JoinParts(Encode(response.BodyText).Replace("\r\n", "<br>\r\n"), txtBody.Text, true, fSig == "paragraph", "");
                    }
                    else
                    {
                        // In plain mode an HTML response is converted to text first, so the plain
                        // box never receives markup.
                        if (response.IsHtml)
                            txtBodyPlain.Text = HtmlConverter.JoinParts(HtmlConverter.HtmlToPlainText(response.BodyText), txtBodyPlain.Text, false, false, "");
                        else
                            txtBodyPlain.Text = HtmlConverter.JoinParts(response.BodyText, txtBodyPlain.Text, false, false, "");
                    }
                }
            }
            if (!bSucceeded)
                this.ResultFailure = PageString("ErrorLoadingResponse");
        }

        /// <summary>
        /// Removes the first lstUploaded item whose Text equals the command argument, then rebinds
        /// the repeater. Matches are collected in a separate list first because the Items
        /// collection cannot be changed while it is being enumerated.
        /// </summary>
        private void rpAttachments_ItemCommand_1(object source, RepeaterCommandEventArgs e)
        {
            string text = (string)e.CommandArgument;
            ArrayList al = new ArrayList(lstUploaded.Items.Count);
            foreach (ListItem li in lstUploaded.Items)
            {
                if (li.Text == text)
                {
                    al.Add(li);
                    break;
                }
            }
            foreach (ListItem li in al)
            {
                lstUploaded.Items.Remove(li);
            }
            ShowFiles();
        }
    }

}
