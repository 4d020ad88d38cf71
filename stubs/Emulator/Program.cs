// The start: a stand-in for the Windows Phone's screen and touch, for a person, as text. It launches Network
// Dashboard on the stand-in phone (WindowsPhone.Phone), reads commands from standard input and prints the screen.
using System;
using System.Linq;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace Emulator
{
    public static class Program
    {
        public static void Main()
        {
            Phone phone = new Phone("NetworkDashboard");
            phone.Open(0);
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string argument = string.Join(" ", words.Skip(1));
                bool done = true;
                switch (words.FirstOrDefault())
                {
                    case "tap": done = phone.Tap(argument); break;
                    case "hold": done = Enumerable.Range(2, Math.Max(0, words.Length - 2)).Any(i => phone.Hold(string.Join(" ", words.Skip(1).Take(i - 1)), string.Join(" ", words.Skip(i)))); break;
                    case "time": done = words.Length == 3 && phone.SetTime(words[1], words[2]); break;
                    case "back": done = phone.Back(); break;
                    case "home": done = phone.Home(); break;
                    case "resume": done = phone.Resume(); break;
                    case "open": int tile; done = int.TryParse(argument, out tile) && phone.Open(tile); break;
                    case "remind": done = phone.Remind(argument); break;
                    case "agent": done = phone.RunAgent(); break;
                    case "wifi": done = OnOff(argument, phone.SetWiFi); break;
                    case "data": done = OnOff(argument, phone.SetData); break;
                    case "bgtasks": done = OnOff(argument, on => phone.BackgroundTasks = on); break;
                    case "operator": done = argument != string.Empty; if (done) phone.Operator = argument == "none" ? string.Empty : argument; break;
                    case "start":
                        for (int i = 0; i < phone.Tiles.Count; i++)
                        {
                            StandardTileData data = phone.Tiles[i].Data;
                            Console.WriteLine("[" + i + "] " + phone.Tiles[i].NavigationUri + " | title: " + data.Title + " | image: " + data.BackgroundImage + " | count: " + data.Count
                                + " | back title: " + data.BackTitle + " | back content: " + data.BackContent + " | back image: " + data.BackBackgroundImage);
                        }
                        continue;
                    case "reminders":
                        foreach (ScheduledAction action in phone.Actions)
                        {
                            Reminder reminder = action as Reminder;
                            Console.WriteLine(action.GetType().Name + " " + action.Name + " | begins " + action.BeginTime.ToString("yyyy-MM-dd HH:mm") + " | expires " + action.ExpirationTime.ToString("yyyy-MM-dd HH:mm")
                                + (reminder == null ? " | " + ((ScheduledTask)action).Description : " | " + reminder.Title + " | " + reminder.Content + " | opens " + reminder.NavigationUri));
                        }
                        continue;
                    default: done = false; break;
                }
                if (!done) Console.WriteLine("(nothing matches: " + line.Trim() + ")");
                Console.WriteLine(phone.Screen());
            }
        }

        private static bool OnOff(string argument, Action<bool> set)
        {
            if (argument != "on" && argument != "off") return false;
            set(argument == "on");
            return true;
        }
    }
}
