// Stand-in for the web browser that shows the player's page: it loads a page, starts the player in the plug-in, prints the page and takes a user's commands.
using System;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SilverlightApplication1;

class Program
{
    static readonly HttpClient http = new HttpClient();

    /// <summary>Commands, one a line: click NAME, select NAME INDEX, slide NAME VALUE, wait SECONDS.</summary>
    static void Main(string[] args)
    {
        Plugin.Navigated = Load;
        Load(new Uri(args[0]));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 1 && words[0] == "wait")
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                Do(words);
                Print();
            });
        }
        Deployment.Current.Dispatcher.BeginInvoke(() => Environment.Exit(0));
        Thread.Sleep(Timeout.Infinite);
    }

    static void Load(Uri page)
    {
        string html = http.GetStringAsync(page).Result;
        Plugin.Start(() => new App(), page, Regex.Match(html, "name=\"initParams\" value=\"([^\"]*)\"").Groups[1].Value);
        Deployment.Current.Dispatcher.BeginInvoke(Print);
    }

    static void Do(string[] words)
    {
        if (words.Length < 2)
            return;
        object element = Application.Current.RootVisual?.FindName(words[1]);
        if (words[0] == "click")
            ((Button)element).OnClick();
        else if (words[0] == "select")
            ((ListBox)element).SelectedIndex = int.Parse(words[2]);
        else if (words[0] == "slide")
            ((Slider)element).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
    }

    /// <summary>Each named element with what it shows; a line "--" ends the page.</summary>
    static void Print()
    {
        foreach (var named in Application.Current.RootVisual?.names ?? new())
            Console.WriteLine(named.Key + ": " + named.Value);
        Console.WriteLine("--");
    }
}
