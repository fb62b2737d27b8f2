using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// Does Unity's part: builds the scenes, runs the frame loop and takes a user's actions from
/// standard input, one a line:
///   type NAME TEXT | click NAME | pick NAME INDEX | key KEY... | say TEXT | wait SECONDS | show | quit
/// NAME is an active object's name (a path end such as Monday/LectureItem(Clone), #N for the N-th).
/// </summary>
public static class Launcher
{
    public static void Main()
    {
        Scenes.Register();
        Player.Start(0);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out string line))
            {
                if (!Run(line.Trim()))
                {
                    break;
                }
            }
            else
            {
                Player.RunFor(0.05);
            }
        }
        Player.Quit();
        // Lets what quitting started, such as a logout, reach the server.
        Player.RunFor(1);
    }

    /// <summary>
    /// Carries out one action; false on quit.
    /// </summary>
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        try
        {
            return Act(words, line.Substring(words[0].Length).Trim());
        }
        catch (Exception e)
        {
            // As Unity's event system does, a handler's exception is logged and the app goes on.
            Debug.LogException(e);
            return true;
        }
    }

    static bool Act(string[] words, string rest)
    {
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Player.RunFor(double.Parse(rest, CultureInfo.InvariantCulture));
                break;
            case "show":
                foreach (GameObject shown in Player.ActiveObjects())
                {
                    string text = Player.VisibleText(shown);
                    if (!string.IsNullOrEmpty(text))
                    {
                        Console.WriteLine($"[{shown.name}] {text}");
                    }
                }
                break;
            case "say":
                Player.Say(rest);
                break;
            case "key":
                Player.PressKeys(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(key => Enum.Parse<KeyCode>(key, true)).ToArray());
                Player.Frame();
                break;
            case "type":
            case "click":
            case "pick":
                GameObject target = Player.Find(words.Length > 1 ? words[1] : "");
                if (target == null)
                {
                    Console.WriteLine("No active object named " + (words.Length > 1 ? words[1] : "''"));
                }
                else if (words[0] == "click")
                {
                    Player.Click(target);
                }
                else if (words[0] == "type")
                {
                    Player.Type(target, words.Length > 2 ? words[2] : "");
                }
                else
                {
                    Player.Pick(target, int.Parse(words[2]));
                }
                Player.Frame();
                break;
            default:
                Console.WriteLine("Unknown action: " + words[0]);
                break;
        }
        return true;
    }
}
