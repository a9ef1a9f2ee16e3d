/*
 * Runs the IMAP, submission and SMTP servers for one test collection. The constructor writes a
 * users file, starts the servers through tests/mail/mailservers.sh on four free loopback ports and
 * polls until three of them accept connections. Dispose stops them with the same script. Tests
 * send mail with Send and read it back with Inbox, while Address and Password derive each
 * account's address and password from its bare name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Xunit;

namespace VSR.Tests
{
  // Dovecot (IMAP, submission) and OpenSMTPD on loopback, started for the e-mail tests by tests/mail/mailservers.sh
  public sealed class MailServers : IDisposable
  {
    public const string Domain = "example.test";
    public readonly string Folder = Path.Combine(TestEnv.WindowsRoot, "mail");
    /// <summary>
    /// FreePort picks each port when the instance is built, so the ports differ per run; they are
    /// passed to the script in the order IMAP, submission, SMTP, LMTP.
    /// </summary>
    public readonly int ImapPort = FreePort(), SubmissionPort = FreePort(), SmtpPort = FreePort(), LmtpPort = FreePort();

    // the servers of this test run, for fixtures that configure connectors before they start
    internal static MailServers Started { get; private set; }

    public MailServers()
    {
      // Set first, so Started refers to this instance while the servers are still starting, and
      // even if startup fails.
      Started = this;
      Directory.CreateDirectory(Folder);
      File.WriteAllLines(Path.Combine(Folder, "users"), new[] { "actions", "alice", "bob", "carol", "sender" }.Select(u => $"{u}@{Domain}:{{PLAIN}}{u}-pw"));
      Script("start", ImapPort.ToString(), SubmissionPort.ToString(), SmtpPort.ToString(), LmtpPort.ToString());
      var until = DateTime.UtcNow.AddSeconds(20);
      // The LMTP port is not polled; the test fails if the other three ports are not accepting
      // connections within 20 seconds.
      while (!Listening(ImapPort) || !Listening(SubmissionPort) || !Listening(SmtpPort))
      {
        Assert.True(DateTime.UtcNow < until, "mail servers did not start");
        Thread.Sleep(200);
      }
    }

    public static string Password(string user) { return user + "-pw"; }
    public static string Address(string user) { return user + "@" + Domain; }

    void Script(params string[] args)
    {
      var psi = new ProcessStartInfo("bash") { UseShellExecute = false };
      psi.ArgumentList.Add(Path.Combine(ASRAdminTests.RepoRoot, "tests", "mail", "mailservers.sh"));
      // The script gets the command first, then the mail folder, then any further arguments; a
      // nonzero exit fails the test.
      psi.ArgumentList.Add(args[0]);
      psi.ArgumentList.Add(Folder);
      foreach (var a in args.Skip(1)) psi.ArgumentList.Add(a);
      using (var p = Process.Start(psi)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
    }

    public void KickImapSessions(string user)
    {
      // Ends the user's open IMAP sessions with doveadm, using the configuration in Folder; its
      // exit code is not checked.
      using (var p = Process.Start("doveadm", $"-c {Folder}/dovecot.conf kick {Address(user)}")) p.WaitForExit();
    }

    internal static int FreePort()
    {
      // Port 0 makes the system assign a free port, which is read back and released so the caller
      // can bind it.
      var l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      int port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    static bool Listening(int port)
    {
      try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
      catch (SocketException) { return false; }
    }

    // the messages in a user's INBOX, waited for until count of them are there
    public MimeMessage[] Inbox(string user, int count)
    {
      // Each pass reconnects and fetches every message. After 20 seconds whatever is there is
      // returned, even fewer than count, which leaves the check to the caller.
      var until = DateTime.UtcNow.AddSeconds(20);
      while (true)
      {
        using (var client = new ImapClient())
        {
          client.Connect("127.0.0.1", ImapPort, MailKit.Security.SecureSocketOptions.None);
          client.Authenticate(Address(user), Password(user));
          client.Inbox.Open(FolderAccess.ReadOnly);
          var messages = Enumerable.Range(0, client.Inbox.Count).Select(i => client.Inbox.GetMessage(i)).ToArray();
          client.Disconnect(true);
          if (messages.Length >= count || DateTime.UtcNow > until)
            return messages;
        }
        Thread.Sleep(300);
      }
    }

    public void Send(string from, string to, string subject, string body)
    {
      var msg = new MimeMessage();
      msg.From.Add(MailboxAddress.Parse(Address(from)));
      msg.To.Add(MailboxAddress.Parse(Address(to)));
      msg.Subject = subject;
      msg.Body = new TextPart("plain") { Text = body };
      // Authenticates as the sender on the submission port without TLS, so from must be one of the
      // accounts in the users file.
      using (var smtp = new MailKit.Net.Smtp.SmtpClient())
      {
        smtp.Connect("127.0.0.1", SubmissionPort, MailKit.Security.SecureSocketOptions.None);
        smtp.Authenticate(Address(from), Password(from));
        smtp.Send(msg);
        smtp.Disconnect(true);
      }
    }

    public void Dispose()
    {
      Script("stop");
    }
  }

  // the tests of the licence, the e-mail connectors and the service share the mail servers and LicenseOperations' static state
  [CollectionDefinition("Service")]
  public class ServiceCollection : ICollectionFixture<MailServers> { }
}
