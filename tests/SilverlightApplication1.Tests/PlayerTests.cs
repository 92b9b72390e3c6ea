/*
 * Each test starts the Server program on a free local port, serving the music folder, then the
 * Browser program on one of its pages, and reads the browser's output as a list of pages. In each
 * page, every named element's ToString gives one line. ListBoxes mark the selected item with "*",
 * and a MediaElement shows its state, position, duration, volume and source. Send writes one
 * browser command and waits for a newer page. Until repeats "wait 0.05" until a condition on the
 * page holds or TimeLimit passes. Tests run one at a time, and each has its own two processes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the player as a user does: the site on tests/music, the browser on one of its pages.</summary>
public sealed class PlayerTests : IDisposable
{
    /// <summary>
    /// Bounds both the wait for any new page in Latest and the whole polling loop in Until.
    /// </summary>
    private static readonly TimeSpan TimeLimit = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Holds the finished pages in print order, while shown collects the current page until its
    /// "--" line. The output handler fills both on another thread, so every access locks pages.
    /// </summary>
    private readonly List<Dictionary<string, string>> pages = new List<Dictionary<string, string>>();
    private Dictionary<string, string> shown = new Dictionary<string, string>();
    private readonly Process server;
    private readonly string site;
    private Process browser;

    public PlayerTests()
    {
        // Binding to port 0 lets the system pick a free port, which is read back and released so
        // the server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        site = "http://127.0.0.1:" + port + "/";
        server = Run("Server.dll", Path.Combine(AppContext.BaseDirectory, "../../../../music"), port.ToString());
        // The server prints its "Serving" line only after its listener has started, so reading
        // that line holds the test until requests can be answered.
        server.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        // browser is null when a test never called Open.
        browser?.Kill();
        server.Kill();
    }

    [Fact]
    public void StartListsTheSongsAndFoldersAndPlaysNothing()
    {
        // The server splits the path at "&GUID=" and appends "&GUID=1" to every link, which is why
        // deck sources end in "/One.wav&GUID=1".
        var page = Open("&GUID=1");
        Assert.Equal("*One.wav, Two.wav", page["listBoxSongs"]);
        Assert.Equal("/.., Sub", page["listBoxFolders"]);
        Assert.Equal("Play", page["buttonPlay"]);
        Assert.StartsWith("Closed", page["mediaElementDeckA"]);
        Assert.StartsWith("Closed", page["mediaElementDeckB"]);
    }

    [Fact]
    public void FoldersOpenTheSubfolderAndTheParent()
    {
        Open("&GUID=1");
        var page = Until("select listBoxFolders 1", p => p["listBoxSongs"] == "*Three.wav");
        Assert.Equal("/..", page["listBoxFolders"]);
        page = Until("select listBoxFolders 0", p => p["listBoxSongs"] == "*One.wav, Two.wav");
        Assert.Equal("/.., Sub", page["listBoxFolders"]);
    }

    [Fact]
    public void AnErrorIsReportedToThePage()
    {
        // With no "&GUID=" in the path, every link gets an empty value after "&GUID=".
        Open("");
        // The stub HtmlWindow.Eval prints "Script: ..." to the console, and the output handler
        // stores it under the key "Script" in the next page.
        var page = Until("wait 0.05", p => p.ContainsKey("Script"));
        Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application ", page["Script"]);
        Assert.Contains("startIndex", page["Script"]);
    }

    [Fact]
    public void PlayPlaysTheSelectedSongAndPreloadsTheNext()
    {
        Open("&GUID=1");
        // Deck B reaching Stopped means it finished opening the next song without playing it.
        var page = Until("click buttonPlay", p => p["mediaElementDeckA"].StartsWith("Playing") && p["textBlockTime"] != "" && p["mediaElementDeckB"].StartsWith("Stopped"));
        Assert.EndsWith("/One.wav&GUID=1", page["mediaElementDeckA"]);
        Assert.EndsWith("/Two.wav&GUID=1", page["mediaElementDeckB"]);
        Assert.Equal("Pause", page["buttonPlay"]);
        Assert.Equal("Deck A Buffer: 100%", page["textBlockm1"]);
        string time = page["textBlockTime"];
        // While playing, the stub's position follows the wall clock, so the time text changes
        // between reprints.
        page = Until("wait 0.05", p => p["textBlockTime"] != time);
        Assert.StartsWith("Playing", page["mediaElementDeckA"]);
    }

    [Fact]
    public void PauseHoldsBothDecksAndPlayResumes()
    {
        Open("&GUID=1");
        Until("click buttonPlay", p => p["mediaElementDeckA"].StartsWith("Playing"));
        var page = Send("click buttonPlay");
        Assert.Equal("Play", page["buttonPlay"]);
        Assert.StartsWith("Paused", page["mediaElementDeckA"]);
        Assert.DoesNotContain("Playing", page["mediaElementDeckB"]);
        TimeSpan paused = Position(page);
        // Pause stores the position, so two reads 0.2 s apart must match exactly.
        Assert.Equal(paused, Position(Send("wait 0.2")));
        page = Send("click buttonPlay");
        Assert.Equal("Pause", page["buttonPlay"]);
        Assert.StartsWith("Playing", page["mediaElementDeckA"]);
        // Allows 0.3 s of play between resuming and the print.
        Assert.InRange(Position(page), paused, paused + TimeSpan.FromSeconds(0.3));
    }

    [Fact]
    public void StopStopsBothDecksAndPlayStartsAgain()
    {
        Open("&GUID=1");
        Until("click buttonPlay", p => p["mediaElementDeckA"].StartsWith("Playing"));
        var page = Send("click buttonStop");
        Assert.Equal("Play", page["buttonPlay"]);
        Assert.StartsWith("Stopped 00:00:00 ", page["mediaElementDeckA"]);
        Assert.DoesNotContain("Playing", page["mediaElementDeckB"]);
        page = Send("click buttonPlay");
        // Only the stub's Source setter enters Opening, so after Stop the player must reassign
        // deck A's source to play again.
        Assert.StartsWith("Opening 00:00:00 ", page["mediaElementDeckA"]);
        page = Until("wait 0.05", p => p["mediaElementDeckA"].StartsWith("Playing"));
        Assert.EndsWith("/One.wav&GUID=1", page["mediaElementDeckA"]);
    }

    [Fact]
    public void PickingASongPlaysItEvenWhenPaused()
    {
        Open("&GUID=1");
        var page = Until("select listBoxSongs 1", p => p["mediaElementDeckA"].StartsWith("Playing"));
        Assert.EndsWith("/Two.wav&GUID=1", page["mediaElementDeckA"]);
        Assert.Equal("One.wav, *Two.wav", page["listBoxSongs"]);
        Send("click buttonPlay");
        page = Until("select listBoxSongs 0", p => p["mediaElementDeckA"].StartsWith("Playing"));
        Assert.EndsWith("/One.wav&GUID=1", page["mediaElementDeckA"]);
    }

    [Fact]
    public void NextAndPreviousMoveTheSelectionAndStopAtTheEnd()
    {
        Open("&GUID=1");
        var page = Until("click buttonNext", p => p["mediaElementDeckA"].StartsWith("Playing"));
        Assert.EndsWith("/Two.wav&GUID=1", page["mediaElementDeckA"]);
        Assert.Equal("One.wav, *Two.wav", page["listBoxSongs"]);
        // On the last song, Next leaves both the selection and the playing deck unchanged.
        page = Send("click buttonNext");
        Assert.Equal("One.wav, *Two.wav", page["listBoxSongs"]);
        Assert.Matches("^Playing .*/Two.wav&GUID=1$", page["mediaElementDeckA"]);
        page = Until("click buttonPrevious", p => p["mediaElementDeckA"].StartsWith("Playing"));
        Assert.EndsWith("/One.wav&GUID=1", page["mediaElementDeckA"]);
        Assert.Equal("*One.wav, Two.wav", page["listBoxSongs"]);
    }

    [Fact]
    public void SeekingMovesTheAudibleDeckAndPlaysEvenWhenPaused()
    {
        Open("&GUID=1");
        Until("click buttonPlay", p => p["mediaElementDeckA"].StartsWith("Playing"));
        Send("click buttonPlay");
        var page = Send("slide sliderSeek 0.5");
        Assert.Equal("Pause", page["buttonPlay"]);
        Assert.StartsWith("Playing", page["mediaElementDeckA"]);
        // The window of 0.5 s to 0.8 s allows for time spent playing after the seek.
        Assert.InRange(Position(page), TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(0.8));
    }

    [Fact]
    public void VolumeSetsBothDecks()
    {
        Open("&GUID=1");
        var page = Send("slide sliderVolume 0.2");
        Assert.Contains(" volume 0.2 ", page["mediaElementDeckA"]);
        Assert.Contains(" volume 0.2 ", page["mediaElementDeckB"]);
    }

    [Fact]
    public void TheIdleDeckPlaysTheNextSongAtTheEndAndTheLastEndsPlay()
    {
        Open("&GUID=1");
        Until("click buttonPlay", p => p["mediaElementDeckA"].StartsWith("Playing"));
        // When deck A ends One.wav, deck B takes over with Two.wav and the selection follows it.
        var page = Until("wait 0.05", p => p["mediaElementDeckB"].StartsWith("Playing"));
        Assert.EndsWith("/Two.wav&GUID=1", page["mediaElementDeckB"]);
        Assert.Equal("One.wav, *Two.wav", page["listBoxSongs"]);
        // At its end the stub pauses a deck and sets its position to the duration. TimeSpan prints
        // "00:00:01" only for exactly one second, so the trailing space matches Two.wav ending at
        // one second.
        Until("wait 0.05", p => p["mediaElementDeckB"].StartsWith("Paused 00:00:01 "));
        page = Send("wait 0.3");
        Assert.DoesNotContain("Playing", page["mediaElementDeckA"]);
        Assert.DoesNotContain("Playing", page["mediaElementDeckB"]);
    }

    /// <summary>
    /// Takes the second word of deck A's text: "Paused 00:00:01.2000000 of ..." gives 1.2 s.
    /// </summary>
    private static TimeSpan Position(Dictionary<string, string> page) => TimeSpan.Parse(page["mediaElementDeckA"].Split(' ')[1]);

    private static Process Run(string program, params string[] arguments)
    {
        // Both helper programs run under dotnet, with stdin redirected for commands and stdout for
        // pages.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
        foreach (string argument in arguments)
            start.ArgumentList.Add(argument);
        return Process.Start(start);
    }

    /// <summary>Starts the browser on the site's page and returns the first page it prints.</summary>
    private Dictionary<string, string> Open(string path)
    {
        browser = Run("Browser.dll", site + path);
        browser.OutputDataReceived += (sender, e) =>
        {
            lock (pages)
            {
                // e.Data is null when the stream closes. Its colon index of -1 then matches
                // neither branch, so the line is ignored.
                int colon = e.Data?.IndexOf(": ") ?? -1;
                if (e.Data == "--")
                {
                    pages.Add(shown);
                    shown = new Dictionary<string, string>();
                }
                else if (colon > 0)
                    shown[e.Data.Substring(0, colon)] = e.Data.Substring(colon + 2);
            }
        };
        browser.BeginOutputReadLine();
        // The first page comes from the Print that Load queues after starting the player.
        return Latest(0, "start");
    }

    private Dictionary<string, string> Send(string command)
    {
        int count;
        // The count is taken before the command is written, so a page printed in reply cannot be
        // missed.
        lock (pages)
            count = pages.Count;
        browser.StandardInput.WriteLine(command);
        return Latest(count, command);
    }

    private Dictionary<string, string> Latest(int count, string after)
    {
        DateTime deadline = DateTime.UtcNow + TimeLimit;
        while (true)
        {
            // Returns the newest page, not the first new one, so pages printed in between are
            // skipped.
            lock (pages)
                if (pages.Count > count)
                    return pages[pages.Count - 1];
            // When TimeLimit passes with no new page, the test fails with the command that was
            // sent.
            Assert.True(DateTime.UtcNow < deadline, "no page after " + after);
            Thread.Sleep(10);
        }
    }

    /// <summary>Sends the command, then waits 0.05 s at a time until the page shows what is expected.</summary>
    private Dictionary<string, string> Until(string command, Func<Dictionary<string, string>, bool> expected)
    {
        DateTime deadline = DateTime.UtcNow + TimeLimit;
        var page = Send(command);
        while (!expected(page))
        {
            // The failure message lists the last page, one "[key, value]" pair per line.
            Assert.True(DateTime.UtcNow < deadline, string.Join("\n", page));
            page = Send("wait 0.05");
        }
        return page;
    }
}
