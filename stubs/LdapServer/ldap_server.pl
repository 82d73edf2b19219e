#!/usr/bin/perl
# Stand-in for a network domain's directory (Active Directory), for agents who sign in through it.
# Not a directory server: it listens on 127.0.0.1 (port from argv[1], default 389) and, through Debian's
# Net::LDAP::Server (libnet-ldap-server-perl), answers a simple bind with success when the bind name
# (DOMAIN\user, as the app sends it) and the password match a line "DOMAIN\user password" of users.txt
# beside this file (the name case-insensitively), and with invalid credentials otherwise; a search
# (the root DSE that is read after the bind) gets one entry for the root DSE.
use strict;
use warnings;
use IO::Select;
use IO::Socket::INET;
use File::Basename qw(dirname);

package DirectoryStandIn;
use base 'Net::LDAP::Server';
use Net::LDAP::Constant qw(LDAP_SUCCESS LDAP_INVALID_CREDENTIALS);
use Net::LDAP::Entry;

my $users_file = File::Basename::dirname(__FILE__) . '/users.txt';

# The client (Mono's DirectoryEntry) only binds and reads the root DSE. After a refused bind or that search
# the stand-in hangs up, so that the client's reader thread ends on the end of the stream before the client
# closes the connection (Mono's LDAP client ends the process when it closes a stream that its reader still reads).
my $hang_up = 0;

sub handle {
	my $self = shift;
	$hang_up = 0;
	my $done = $self->SUPER::handle(@_);
	return $hang_up || $done;
}

sub bind {
	my ($self, $request) = @_;
	my $name = lc($request->{name} // '');
	my $password = $request->{authentication}{simple} // '';
	open(my $fh, '<', $users_file) or die "cannot read $users_file: $!";
	while (my $line = <$fh>) {
		next if $line =~ /^\s*(#|$)/;
		my ($user, $secret) = split(' ', $line, 2);
		$secret =~ s/\s+$//;
		if (lc($user) eq $name && $password ne '' && $secret eq $password) {
			return { matchedDN => '', errorMessage => '', resultCode => LDAP_SUCCESS };
		}
	}
	$hang_up = 1;
	return { matchedDN => '', errorMessage => 'invalid credentials', resultCode => LDAP_INVALID_CREDENTIALS };
}

sub search {
	my ($self, $request) = @_;
	$hang_up = 1;
	my $root = Net::LDAP::Entry->new;
	$root->dn('');
	$root->add(objectClass => ['top'], namingContexts => [''], supportedLDAPVersion => ['3']);
	return ({ matchedDN => '', errorMessage => '', resultCode => LDAP_SUCCESS }, $root);
}

package main;

my $port = $ARGV[0] || 389;
my $listener = IO::Socket::INET->new(Listen => 5, LocalAddr => '127.0.0.1', LocalPort => $port, Proto => 'tcp', ReuseAddr => 1)
	or die "cannot listen on 127.0.0.1:$port: $!";
my $select = IO::Select->new($listener);
my %handlers;
$| = 1;
print "Directory stand-in on 127.0.0.1:$port\n";
while (my @ready = $select->can_read) {
	foreach my $fh (@ready) {
		if ($fh == $listener) {
			my $client = $listener->accept or next;
			$select->add($client);
			$handlers{*$client} = DirectoryStandIn->new($client);
		} elsif ($handlers{*$fh}->handle) {
			$select->remove($fh);
			delete $handlers{*$fh};
			$fh->close;
		}
	}
}
