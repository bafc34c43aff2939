/*
 * Sends one plain-text message to a single recipient over SMTP. The host, port, SSL flag, sender
 * address and password come from appSettings, and the sender address is used both as From and as
 * the login user name.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace TELRAVIK.Infrastructure.Email
{
  public static class EmailUtil
  {
    public static void Send(string email, string subject, string content)
    {
      var enableSsl = ConfigurationManager.AppSettings["EnableSsl"];
      var emailOrigem = ConfigurationManager.AppSettings["ServerEmail"];
      var passwords = ConfigurationManager.AppSettings["Password"];
      var port = ConfigurationManager.AppSettings["Port"];
      var server = ConfigurationManager.AppSettings["Host"];

      using (SmtpClient client = new SmtpClient())
      {
        client.Host = server;
        // A missing setting converts to 0 here, or to false for the SSL flag; a non-numeric or
        // non-boolean value throws FormatException.
        client.Port = System.Convert.ToInt32(port);
        client.EnableSsl = System.Convert.ToBoolean(enableSsl);
        client.DeliveryMethod = SmtpDeliveryMethod.Network;
        client.UseDefaultCredentials = false;
        client.Credentials = new NetworkCredential(emailOrigem, passwords);

        using (MailMessage message = new MailMessage())
        {
          message.From = new MailAddress(emailOrigem);
          message.To.Add(new MailAddress(email));
          message.Subject = subject;
          message.Body = content;

          // Send blocks until the server accepts the message and throws SmtpException on failure;
          // the using blocks dispose the message and the client afterwards.
          client.Send(message);
        }
      }
    }
  }
}
