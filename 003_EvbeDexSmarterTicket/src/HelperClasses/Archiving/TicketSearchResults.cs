/*
 * Holds the result of one archive search together with the search form's inputs: the text, the
 * department dropdown index and the two checkboxes. It is set at construction and exposed
 * read-only. SessionHelper stores one in session under "ArchivedTicketList". The tickets array is
 * kept as passed in, so the caller and this object share it.
 */
namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
    /// <summary>
    /// Container for ticket search results.
    /// </summary>
    internal class TicketSearchResults
    {
        private ArchiveInfo _archive;
        private TicketInfo[] _tickets;
        private string _textInput;
        private int _ddDepartmentIndex;
        private bool _searchNumbersChecked;
        private bool _searchEmailChecked;
        
        public TicketSearchResults(ArchiveInfo archive, TicketInfo[] tickets, string textInput, int ddDepartmentIndex, bool searchNumbersChecked, bool searchEmailChecked)
        {
            _archive = archive;
            _tickets = tickets;
            _textInput = textInput;
            _ddDepartmentIndex = ddDepartmentIndex;
            _searchNumbersChecked = searchNumbersChecked;
            _searchEmailChecked = searchEmailChecked;
        }

        public ArchiveInfo Archive { get { return _archive; } }
        public TicketInfo[] Tickets { get { return _tickets; } }
        public string TextInput { get { return _textInput; } }
        public bool SearchNumbersChecked { get { return _searchNumbersChecked; } }
        public bool SearchEmailChecked { get { return _searchEmailChecked; } }
        public int DepartmentDropdownIndex { get { return _ddDepartmentIndex; } }
    }

}
