// Scripts every page loads (CustomPageBase.HeadItems): the popups, links and confirmations
// that the pages, menus and sidebar call.
function BringUpWindow(url, name, width, height) {
	var win = window.open(url, name, 'width=' + width + ',height=' + height + ',resizable=yes,scrollbars=yes,status=yes');
	if (win) win.focus();
	return false;
}
function BringUpPage(url) { return BringUpWindow(url, 'page', 780, 580); }
function BringUpHelp(url) { return BringUpWindow(url, 'help', 780, 580); }
function BringUpAbout(url) { return BringUpWindow(url, 'about', 500, 420); }
function BringUpWindow_SSVersion(url) { return BringUpWindow(url, 'site', 800, 600); }
function PopUp(url) { return BringUpWindow(url, 'popup', 640, 480); }

// Ticket side pages, opened from the ticket pages in the same folder.
function SidebarLinksScriptsOpenNotes(ticket) { return PopUp('frmNotes.aspx?ticketnum=' + encodeURIComponent(ticket)); }
function SidebarLinksScriptsOpenResolutions(ticket) { return PopUp('frmResolutions.aspx?ticketnum=' + encodeURIComponent(ticket)); }
function SidebarLinksScriptsOpenHistory(ticket) { return PopUp('frmTicketHistory.aspx?ticketnum=' + encodeURIComponent(ticket)); }
function SidebarLinksScriptsOpenTransferNotes(ticket) { return PopUp('frmTicketHistory.aspx?type=transfernotes&ticketnum=' + encodeURIComponent(ticket)); }

// Delete links set ConfirmDeleteText and ConfirmDeleteUrl, then call ConfirmDelete().
var ConfirmDeleteText = '';
var ConfirmDeleteUrl = '';
function ConfirmDelete() {
	if (confirm(ConfirmDeleteText)) window.location.href = ConfirmDeleteUrl;
}

function print_iframe(name) {
	var frame = window.frames[name];
	if (frame) { frame.focus(); frame.print(); } else { window.print(); }
}
