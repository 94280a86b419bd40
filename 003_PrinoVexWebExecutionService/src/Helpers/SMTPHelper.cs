using System;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Model;

namespace PrinoVex.Web.ExecutionService.Helpers
{
  public static class SMTPHelper
  {
    /// <summary>
    /// Returns false when the server's greeting or its reply to the hello line has the wrong code.
    /// DNS, connect and parse failures throw instead of returning false.
    /// </summary>
    public static bool TestConnection(string SmtpServerAddress, int SmtpServerPort)
    {
      IPHostEntry hostEntry = Dns.GetHostEntry(SmtpServerAddress);
      // Only the first resolved address is tried.
      var ep = new IPEndPoint(hostEntry.AddressList[0], SmtpServerPort);
      using (var socket = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
      {
        socket.Connect(ep);
        if (!Get(socket, 220))
        {
          return false;
        }

        // The greeting line carries this machine's host name.
        Send(socket, string.Format(EncryptedStrings.Get(9170), Dns.GetHostName()));
        if (!Get(socket, 250))
        {
          return false;
        }

        return true;
      };
    }

    private static void Send(Socket socket, string message)
    {
      byte[] msg = Encoding.ASCII.GetBytes(message);
      socket.Send(msg, 0, msg.Length, SocketFlags.None);
    }

    private static bool Get(Socket socket, int expected)
    {
      // Polls every 100 ms with no timeout, so a silent server blocks the caller.
      while (socket.Available == 0)
      {
        Thread.Sleep(100);
      }

      byte[] reply = new byte[1024];
      // Reads only what has arrived so far, so a reply split across packets is read in part.
      socket.Receive(reply, 0, socket.Available, SocketFlags.None);
      string answer = Encoding.ASCII.GetString(reply);
      // The first three characters must be digits, or Convert throws.
      int code = Convert.ToInt32(answer.Substring(0, 3));
      if (code == expected)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public static void SendEmail(SMTPConfiguration SmtpSettings, MailMessageDTO EmailMessage)
    {

      SmtpClient smtp = new SmtpClient(SmtpSettings.Server, SmtpSettings.Port)
      {
        UseDefaultCredentials = false,
        EnableSsl = true,
        Credentials = new NetworkCredential(SmtpSettings.Username, SmtpSettings.Password)
      };

      MailMessage mail = new MailMessage();
      mail.To.Add(EmailMessage.To);
      mail.From = new MailAddress(SmtpSettings.Sender, SmtpSettings.SenderName);
      mail.Subject = EncryptedStrings.Get(9194);
      mail.IsBodyHtml = EmailMessage.IsBodyHtml;
      // The placeholder token in the body is replaced by the recipient's name. The subject is
      // fixed, whatever the message holds.
      mail.Body = EmailMessage.Body.Replace(EncryptedStrings.Get(2894), EmailMessage.RecipientName);
      smtp.Send(mail);
    }

    public static void SendMail(SMTPConfiguration SMTPConfig, MailMessage message)
    {

      SmtpClient smtp = new SmtpClient(SMTPConfig.Server, SMTPConfig.Port)
      {
        UseDefaultCredentials = false,
        EnableSsl = true,
        Credentials = new NetworkCredential(SMTPConfig.Username, SMTPConfig.Password)
      };
      // Any sender already set on the message is overwritten with the configured one.
      message.From = new MailAddress(SMTPConfig.Sender, SMTPConfig.SenderName);
      smtp.Send(message);
    }
  }
}
