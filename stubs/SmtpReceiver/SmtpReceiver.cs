// Stand-in for the mail server that Infrastructure's EmailUtil sends through: a plain SMTP
// receiver (RFC 5321, no TLS, no AUTH) listening on 127.0.0.1 on the port it is given (the one the
// configuration names to EmailUtil). It keeps each message it accepts, with its subject and text
// body decoded, so a test can read what was mailed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SmtpReceiver
{
    /// <summary>
    /// One message as the receiver got it: the envelope recipients, the decoded subject and body.
    /// </summary>
    public sealed class ReceivedMessage
    {
        public IList<string> Recipients { get; internal set; }

        public string Subject { get; internal set; }

        public string Body { get; internal set; }
    }

    /// <summary>
    /// Accepts SMTP sessions one after another until disposed; a message is stored before its
    /// DATA is acknowledged, so it is there when the sender's Send returns.
    /// </summary>
    public sealed class SmtpReceiver : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private readonly TcpListener _listener;
        private readonly List<ReceivedMessage> _messages = new List<ReceivedMessage>();

        public SmtpReceiver(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public IList<ReceivedMessage> Messages
        {
            get { lock (_messages) { return _messages.ToArray(); } }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        Serve(client.GetStream());
                    }
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(NetworkStream stream)
        {
            // Bytes map one to one onto Latin-1 chars; the body's own charset is applied when decoding.
            var reader = new StreamReader(stream, Latin1);
            var writer = new StreamWriter(stream, Latin1) { NewLine = "\r\n", AutoFlush = true };
            var recipients = new List<string>();
            writer.WriteLine("220 localhost SMTP ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                switch (command)
                {
                    case "EHLO":
                    case "HELO":
                    case "NOOP":
                    case "MAIL":
                        writer.WriteLine("250 OK");
                        break;
                    case "RSET":
                        recipients.Clear();
                        writer.WriteLine("250 OK");
                        break;
                    case "RCPT":
                        recipients.Add(Regex.Match(line, "<([^>]*)>").Groups[1].Value);
                        writer.WriteLine("250 OK");
                        break;
                    case "DATA":
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            // Undo the sender's dot-stuffing.
                            data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        }
                        ReceivedMessage message = Parse(data.ToString());
                        message.Recipients = recipients.ToArray();
                        lock (_messages) { _messages.Add(message); }
                        recipients.Clear();
                        writer.WriteLine("250 OK");
                        break;
                    case "QUIT":
                        writer.WriteLine("221 Bye");
                        return;
                    default:
                        writer.WriteLine("502 Command not implemented");
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a single-part message: headers up to the first empty line, then the body in its
        /// transfer encoding (base64, quoted-printable or plain) and charset.
        /// </summary>
        private static ReceivedMessage Parse(string data)
        {
            int split = data.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = split < 0 ? data : data.Substring(0, split);
            string body = split < 0 ? string.Empty : data.Substring(split + 4);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Folded header lines continue the previous one.
            foreach (string field in Regex.Split(head, "\r\n(?![ \t])"))
            {
                int colon = field.IndexOf(':');
                if (colon > 0)
                {
                    headers[field.Substring(0, colon).Trim()] = Regex.Replace(field.Substring(colon + 1), "\r\n[ \t]", " ").Trim();
                }
            }

            string value;
            Encoding charset = Encoding.ASCII;
            Match charsetMatch = Regex.Match(headers.TryGetValue("Content-Type", out value) ? value : string.Empty, "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
            if (charsetMatch.Success)
            {
                charset = Encoding.GetEncoding(charsetMatch.Groups[1].Value);
            }

            string transfer = headers.TryGetValue("Content-Transfer-Encoding", out value) ? value.ToLowerInvariant() : string.Empty;
            if (body.EndsWith("\r\n"))
            {
                body = body.Substring(0, body.Length - 2);
            }

            return new ReceivedMessage
            {
                Subject = DecodeWords(headers.TryGetValue("Subject", out value) ? value : string.Empty),
                Body = charset.GetString(Decode(body, transfer))
            };
        }

        private static byte[] Decode(string text, string transfer)
        {
            if (transfer == "base64")
            {
                return Convert.FromBase64String(Regex.Replace(text, "\\s", string.Empty));
            }

            if (transfer == "quoted-printable")
            {
                return QuotedPrintable(text, false);
            }

            return Latin1.GetBytes(text);
        }

        /// <summary>
        /// Quoted-printable (RFC 2045), or the "Q" encoding of header words (RFC 2047), where "_" is a space.
        /// </summary>
        private static byte[] QuotedPrintable(string text, bool header)
        {
            text = Regex.Replace(text, "=\r\n", string.Empty);
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.Add(header && text[i] == '_' ? (byte)' ' : (byte)text[i]);
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Decodes the encoded words (=?charset?B|Q?text?=) of a header; the space between two
        /// encoded words is dropped.
        /// </summary>
        private static string DecodeWords(string value)
        {
            value = Regex.Replace(value, "(\\?=)\\s+(=\\?)", "$1$2");
            return Regex.Replace(value, "=\\?([^?]+)\\?([BbQq])\\?([^?]*)\\?=", m =>
            {
                Encoding encoding = Encoding.GetEncoding(m.Groups[1].Value);
                byte[] bytes = m.Groups[2].Value.ToUpperInvariant() == "B"
                    ? Convert.FromBase64String(m.Groups[3].Value)
                    : QuotedPrintable(m.Groups[3].Value, true);
                return encoding.GetString(bytes);
            });
        }
    }
}
