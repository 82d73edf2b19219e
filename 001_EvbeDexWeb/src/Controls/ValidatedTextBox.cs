/*
 * Extends TextBox with opt-in server-side checks that run only when a caller invokes Validate.
 * Each check has a Check flag and its parameters stored in ViewState, so they persist across
 * postbacks; RegexOptions is the exception and lives in a plain field. Validate may trim Text
 * first, then tests spaces, length bounds, integer parsing, e-mail shape, a custom regex, IPv4
 * form, and required and forbidden characters, in that order, returning false at the first
 * failure. ValidateIP is static and is reused by the e-mail check for domains written as bare IPv4
 * addresses.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// ValidatedTextBox performs checks for common textbox usability situations.
    /// This includes:
    /// - Min text length checking
    /// - Max text length checking
    /// - Required character checking
    /// - Invalid character checking
    /// - Integer checking
    /// - Regex checking
    /// 
    /// This control simply extends System.Web.UI.WebControls.TextBox.
    /// </summary>
	[ToolboxData("<{0}:ValidatedTextBox runat=server></{0}:ValidatedTextBox>")]
	[DefaultProperty("Text")]
    public class ValidatedTextBox : System.Web.UI.WebControls.TextBox
    {
        #region Properties

        /// <summary>
        /// A missing ViewState entry reads as false. Every Check flag below follows the same
        /// pattern.
        /// </summary>
        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckRequiredChars
        {
            get
            {
                object o = ViewState["_VTB_CheckRequiredChars"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckRequiredChars"] = value;
            }
        }

        /// <summary>
        /// Null until set. Validate enumerates this array whenever CheckRequiredChars is true, so
        /// it must be assigned before enabling that flag.
        /// </summary>
        public char[] RequiredChars
        {
            get
            {
                object o = ViewState["_VTB_RequiredChars"];
                return( (o == null) ? null : (char[])o);
            }
            set { ViewState["_VTB_RequiredChars"] = value; }
        }

        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckInvalidChars
        {
            get
            {
                object o = ViewState["_VTB_CheckInvalidChars"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckInvalidChars"] = value;
            }
        }

        /// <summary>
        /// Null until set. Validate enumerates it when CheckInvalidChars is true, so it must be
        /// assigned first.
        /// </summary>
        public char[] InvalidChars
        {
            get
            {
                object o = ViewState["_VTB_InvalidChars"];
                return( (o == null) ? null : (char[])o);
            }
            set { ViewState["_VTB_InvalidChars"] = value; }
        }

        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckMinTextLength
        {
            get
            {
                object o = ViewState["_VTB_CheckMinTextLength"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckMinTextLength"] = value;
            }
        }

        /// <summary>
        /// Compared with the length after any trim, e.g. 3 rejects "ab" and accepts "abc".
        /// </summary>
        [Bindable(true), DefaultValue(0), Category("Appearance")]
        public int MinTextLength
        {
            get
            {
                object o = ViewState["_VTB_MinTextLength"];
                return( (o == null) ? 0 : (int)o );
            }
            set { ViewState["_VTB_MinTextLength"] = value; }
        }

        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckMaxTextLength
        {
            get
            {
                object o = ViewState["_VTB_CheckMaxTextLength"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckMaxTextLength"] = value;
            }
        }

        /// <summary>
        /// Defaults to 0, so turning on CheckMaxTextLength without setting this rejects any
        /// non-empty text.
        /// </summary>
        [Bindable(true), DefaultValue(0), Category("Appearance")]
        public int MaxTextLength
        {
            get
            {
                object o = ViewState["_VTB_MaxTextLength"];
                return( (o == null) ? 0 : (int)o );
            }
            set { ViewState["_VTB_MaxTextLength"] = value; }
        }

        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckIsInt
        {
            get
            {
                object o = ViewState["_VTB_CheckIsInt"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckIsInt"] = value;
            }
        }

        /// <summary>
        /// This flag alone also triggers the integer parse. Zero passes, since only values below 0
        /// are rejected.
        /// </summary>
        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckIsPositiveInt
        {
            get
            {
                object o = ViewState["_VTB_CheckIsPositiveInt"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckIsPositiveInt"] = value;
            }
        }

        /// <summary>
        /// When on, Validate returns the e-mail result directly, so the regex, IP and character
        /// checks never run.
        /// </summary>
        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckIsEmail
        {
            get
            {
                object o = ViewState["_VTB_CheckIsEmail"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckIsEmail"] = value;
            }
        }

        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckRegex
        {
            get
            {
                object o = ViewState["_VTB_CheckRegex"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckRegex"] = value;
            }
        }

        /// <summary>
        /// The empty default matches any text, so CheckRegex with no pattern always passes.
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string RegexPattern
        {
            get
            {
                object o = ViewState["_VTB_RegexPattern"];
                return( (o == null) ? "" : (string)o );
            }
            set { ViewState["_VTB_RegexPattern"] = value; }
        }

        /// <summary>
        /// The local part is dot-joined runs of characters other than brackets, punctuation
        /// specials, whitespace and '@', or else a quoted string. The domain is a bracketed dotted
        /// quad, or dot-separated labels ending in at least two letters.
        /// </summary>
        protected static string RegexEmailPattern = @"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$";

        [Bindable(true), CLSCompliant(false), DefaultValue(RegexOptions.None), Category("Appearance")]
        protected RegexOptions _RegexOptions = RegexOptions.None;
        public RegexOptions RegexOptions
        {
            get { return _RegexOptions;}
            set { _RegexOptions = value; }
        }

        /// <summary>
        /// Like CheckIsEmail, it returns ValidateIP's result at once and skips the required and
        /// invalid character checks.
        /// </summary>
        [Bindable(true), DefaultValue(false), Category("Appearance")]
        public bool CheckIP
        {
            get
            {
                object o = ViewState["_VTB_CheckIP"];
                return( (o == null) ? false : (bool)o );
            }
            set
            {
                ViewState["_VTB_CheckIP"] = value;
            }
        }

        /// <summary>
        /// Only the ' ' character is tested; tabs and other whitespace still pass.
        /// </summary>
        [Bindable(true), DefaultValue(true), Category("Appearance")]
        public bool AllowSpaces
        {
            get
            {
                object o = ViewState["_VTB_AllowSpaces"];
                return( (o == null) ? true : (bool)o );
            }
            set
            {
                ViewState["_VTB_AllowSpaces"] = value;
            }
        }

        /// <summary>
        /// When true, Validate writes the trimmed value back into Text, except for password-mode
        /// boxes.
        /// </summary>
        [Bindable(true), DefaultValue(true), Category("Appearance")]
        public bool TrimBeforeValidate
        {
            get
            {
                object o = ViewState["_VTB_TrimBeforeValidate"];
                return( (o == null) ? true : (bool)o );
            }
            set
            {
                ViewState["_VTB_TrimBeforeValidate"] = value;
            }
        }

        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string Description
        {
            get
            {
                object o = ViewState["_VTB_Description"];
                return( (o == null) ? "" : (string)o);
            }
            set { ViewState["_VTB_Description"] = value; }
        }

        #endregion

        public static bool ValidateIP(string ip)
        {
            if( ip == null )
                return false;

            string[] temp1 = ip.Split('.');
            if( temp1.Length != 4 )
                return false;

            foreach(string s1 in temp1)
            {
                try
                {
                    int temp2 = Convert.ToInt32(s1, System.Globalization.CultureInfo.InvariantCulture);
                    if( temp2<0 || temp2>255 )
                        return false;
                }
                catch
                {
                    return false;
                }
            }
            return( true );
        }

        /// <summary>
        /// Performs all validation and returns the result.
        /// </summary>
        public bool Validate()
        {
            // Password boxes are never trimmed, so spaces at either end of a password stay part of
            // the value.
            if( TrimBeforeValidate && TextMode!=System.Web.UI.WebControls.TextBoxMode.Password)
                Trim();

            if( !AllowSpaces && Text.IndexOf(' ')>-1 )
                return( false );

            if( CheckMinTextLength && Text.Length<MinTextLength )
                return( false );
            
            if( CheckMaxTextLength && Text.Length>MaxTextLength )
                return( false );


            // Parses with invariant culture. Text that is not a number, or is out of Int32 range
            // such as "3000000000", throws and fails.
            if( CheckIsInt || CheckIsPositiveInt )
                try
                {
                    int temp = Convert.ToInt32( Text, System.Globalization.CultureInfo.InvariantCulture );
                    if( CheckIsPositiveInt && temp<0 )
                        return( false );
                }
                catch
                {
                    return( false );
                }

            if( CheckIsEmail )
            {
                string[] temp = Text.Split('@');
                if( temp.Length != 2 )
                    return( false );
                if( temp[0].Length < 1 )
                    return( false );
                if( ValidateIP(temp[1]) )
                    return( Regex.IsMatch(temp[0]+"@domain.com", RegexEmailPattern) );
                return( Regex.IsMatch(Text, RegexEmailPattern) );
            }
                

            // Uses the RegexOptions property, whose value does not persist across postbacks.
            if( CheckRegex && !Regex.IsMatch( Text, RegexPattern, RegexOptions ) )
                return( false );


            if( CheckIP )
                return( ValidateIP( Text ) );

            // Every listed character must occur at least once, e.g. {'a','1'} rejects "abc" and
            // accepts "a1c".
            if( CheckRequiredChars )
                foreach( char c in RequiredChars )
                    if( Text.IndexOf(c) == -1 )
                        return( false );

            // Any single occurrence of any listed character fails the text.
            if( CheckInvalidChars )
                foreach( char c in InvalidChars )
                    if( Text.IndexOf(c) > -1 )
                        return( false );


            // WHEW, all validation passed!!
            return( true );
        }

        /// <summary>
        /// Writes the trimmed value back into Text, so it changes what the page reads afterwards as
        /// well as what Validate checks.
        /// </summary>
        public void Trim()
        {
            this.Text = this.Text.Trim();
        }

    }
}
