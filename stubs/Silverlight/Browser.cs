// Stand-in for Silverlight's bridge to the browser page (System.Windows.Browser).
using System;
using System.Net;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlDocument Document { get; } = new HtmlDocument();
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlDocument
    {
        public Uri DocumentUri { get; internal set; }
    }

    public class HtmlWindow
    {
        /// <summary>Leaves the page and has the browser load the new one.</summary>
        public void Navigate(Uri navigateToUri)
        {
            Application.Current.OnExit();
            Plugin.Navigated(navigateToUri);
        }

        /// <summary>Shows the script as the browser's error console does.</summary>
        public object Eval(string code)
        {
            Console.WriteLine("Script: " + code);
            return null;
        }
    }

    public static class HttpUtility
    {
        public static string UrlDecode(string s) => WebUtility.UrlDecode(s);
    }
}
