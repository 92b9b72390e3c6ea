// Replacement for the web site that serves the player: a folder's page with the plug-in's initParams, and song files.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

class Program
{
    static void Main(string[] args)
    {
        string root = Path.GetFullPath(args[0]);
        string site = "http://127.0.0.1:" + (args.Length > 1 ? args[1] : "8080") + "/";
        var listener = new HttpListener();
        listener.Prefixes.Add(site);
        listener.Start();
        Console.WriteLine("Serving " + root + " on " + site);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            // The part of the path before &GUID= names a folder or file; the value after goes into every link.
            string[] path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Split("&GUID=", 2);
            string suffix = "&GUID=" + (path.Length > 1 ? path[1] : "");
            string local = Path.Combine(root, path[0].Trim('/'));
            byte[] answer = new byte[0];
            if (Directory.Exists(local))
            {
                var initParams = Directory.GetFiles(local).OrderBy(f => f, StringComparer.Ordinal).Select((f, i) => "song" + i + "=" + WebUtility.UrlEncode(site + Link(root, f) + suffix))
                    .Concat(Directory.GetDirectories(local).OrderBy(d => d, StringComparer.Ordinal).Select((d, i) => "folder" + i + "=" + WebUtility.UrlEncode("/" + Link(root, d) + suffix)));
                answer = Encoding.UTF8.GetBytes("<html><body><object type=\"application/x-silverlight-2\"><param name=\"initParams\" value=\"" + string.Join(",", initParams) + "\" /></object></body></html>");
            }
            else if (File.Exists(local))
                answer = File.ReadAllBytes(local);
            else
                context.Response.StatusCode = 404;
            context.Response.OutputStream.Write(answer);
            context.Response.Close();
        }
    }

    static string Link(string root, string path) => Path.GetRelativePath(root, path).Replace('\\', '/');
}
