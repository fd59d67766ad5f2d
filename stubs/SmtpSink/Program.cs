// Stand-in for the mail server the server's e-mail notifications are sent to (SmtpConfigs row:
// ServerAddress, SmtpPort). It accepts plain SMTP on 127.0.0.1:<port> (EHLO/HELO, AUTH PLAIN or
// LOGIN with any account, MAIL, RCPT, DATA, RSET, NOOP, QUIT; no STARTTLS, so a configuration with
// SSL is refused as by a server without TLS) and delivers nowhere: each message is written, as
// received, to <folder>/<time>-<n>.eml, headed by the envelope (X-Sink-From, X-Sink-To and, when it
// signed in, X-Sink-User). Each session is written to the console.
// Usage: mono SmtpSink.exe <port> <folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    /// <summary>
    /// Listens on 127.0.0.1 and the port given on the command line and runs until it is stopped.
    /// </summary>
    public static class Program
    {
        private static string s_folder;
        private static int s_count;

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("Usage: mono SmtpSink.exe <port> <folder>");
                return 2;
            }
            s_folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(s_folder);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SMTP sink listening on 127.0.0.1:{0}, messages in {1}", port, s_folder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One SMTP session, ended by QUIT or by the client closing the connection.</summary>
        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    string from = null;
                    string user = null;
                    List<string> to = new List<string>();

                    writer.WriteLine("220 127.0.0.1 SMTP sink ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = (line.Length >= 4 ? line.Substring(0, 4) : line).ToUpperInvariant();
                        string argument = line.Length > 5 ? line.Substring(5).Trim() : "";
                        switch (verb)
                        {
                            case "EHLO":
                                writer.WriteLine("250-127.0.0.1");
                                writer.WriteLine("250-AUTH PLAIN LOGIN");
                                writer.WriteLine("250 8BITMIME");
                                break;
                            case "HELO":
                                writer.WriteLine("250 127.0.0.1");
                                break;
                            case "AUTH":
                                user = Authenticate(argument, reader, writer);
                                break;
                            case "MAIL":
                                from = Address(argument);
                                to.Clear();
                                writer.WriteLine("250 OK");
                                break;
                            case "RCPT":
                                if (from == null)
                                {
                                    writer.WriteLine("503 MAIL first");
                                    break;
                                }
                                to.Add(Address(argument));
                                writer.WriteLine("250 OK");
                                break;
                            case "DATA":
                                if (to.Count == 0)
                                {
                                    writer.WriteLine("503 RCPT first");
                                    break;
                                }
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                string file = Store(from, to, user, reader);
                                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} message from {1} to {2}: {3}", DateTime.Now, from, String.Join(", ", to), file);
                                writer.WriteLine("250 OK queued as " + Path.GetFileName(file));
                                from = null;
                                to.Clear();
                                break;
                            case "RSET":
                                from = null;
                                to.Clear();
                                writer.WriteLine("250 OK");
                                break;
                            case "NOOP":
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
            }
            catch (IOException e)
            {
                Console.WriteLine("Session ended: " + e.Message);
            }
        }

        /// <summary>Takes any account; returns the user name given (AUTH PLAIN or LOGIN).</summary>
        private static string Authenticate(string argument, StreamReader reader, StreamWriter writer)
        {
            string[] parts = argument.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string mechanism = parts.Length > 0 ? parts[0].ToUpperInvariant() : "";
            string user = null;
            if (mechanism == "PLAIN")
            {
                string response = parts.Length > 1 ? parts[1] : null;
                if (response == null)
                {
                    writer.WriteLine("334 ");
                    response = reader.ReadLine();
                }
                string[] fields = Decode(response).Split('\0');
                user = fields.Length > 1 ? fields[1] : "";
            }
            else if (mechanism == "LOGIN")
            {
                string response = parts.Length > 1 ? parts[1] : null;
                if (response == null)
                {
                    writer.WriteLine("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Username:")));
                    response = reader.ReadLine();
                }
                user = Decode(response);
                writer.WriteLine("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Password:")));
                reader.ReadLine();
            }
            else
            {
                writer.WriteLine("504 Unrecognized authentication type");
                return null;
            }
            writer.WriteLine("235 Authentication successful");
            return user;
        }

        private static string Decode(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? ""));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        /// <summary>The address of "FROM:&lt;a@b&gt;" or "TO:&lt;a@b&gt;".</summary>
        private static string Address(string argument)
        {
            int colon = argument.IndexOf(':');
            string address = colon >= 0 ? argument.Substring(colon + 1) : argument;
            int space = address.Trim().IndexOf(' ');
            address = space > 0 ? address.Trim().Substring(0, space) : address.Trim();
            return address.Trim('<', '>', ' ');
        }

        /// <summary>Reads the message up to the lone dot and writes it to a new file.</summary>
        private static string Store(string from, List<string> to, string user, StreamReader reader)
        {
            StringBuilder text = new StringBuilder();
            text.Append("X-Sink-From: ").Append(from).Append("\r\n");
            text.Append("X-Sink-To: ").Append(String.Join(", ", to)).Append("\r\n");
            if (user != null)
            {
                text.Append("X-Sink-User: ").Append(user).Append("\r\n");
            }
            string line;
            while ((line = reader.ReadLine()) != null && line != ".")
            {
                // Dot-stuffing: a leading dot was doubled by the sender.
                text.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
            }
            string file = Path.Combine(s_folder, String.Format("{0:yyyyMMdd-HHmmss}-{1}.eml", DateTime.Now, Interlocked.Increment(ref s_count)));
            File.WriteAllText(file, text.ToString());
            return file;
        }
    }
}
