using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace BackofficeServer
{
    /// <summary>
    /// Stand-in for the back-office server: answers each POST with the settings of the label it
    /// names from labels.txt, and refuses every licence key (0 days left).
    /// </summary>
    static class Program
    {
        const string Delimiter = "__del__";

        static void Main(string[] args)
        {
            Dictionary<string, string[]> labels = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "labels.txt"))
                .Select(line => line.Split(new[] { Delimiter }, StringSplitOptions.None))
                .ToDictionary(fields => fields[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine(string.Format("Back-office stand-in listening on {0}", args[0]));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Dictionary<string, string> form = new Dictionary<string, string>();
                foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    form[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                }
                Console.WriteLine(string.Join(" ", form.Select(field => string.Format("{0}={1}", field.Key, field.Value))));

                string reply = "";
                string labelId;
                string lang;
                string[] fields;
                form.TryGetValue("lang", out lang);
                if (form.TryGetValue("labelid", out labelId) && labels.TryGetValue(labelId, out fields))
                {
                    reply = string.Join(Delimiter, fields.Skip(1).Take(28).Select(field => field.Replace("{lang}", lang))) + Delimiter + "0";
                }

                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
