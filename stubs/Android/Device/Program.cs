// The device: starts the app as Android does (the launcher activity, then the activities it starts), runs the main
// loop, prints the screen once the app is idle after each command, and takes the user's commands, one a line, from
// standard input or from --script <file>.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Sydavex.Device
{
    /// <summary>
    /// Reads commands one at a time: a background thread queues each line that is not blank and
    /// does not start with "#", and the main loop runs posted work first. Between commands it
    /// prints the screen once the loop and HTTP have both been quiet for 300 ms, or once 15 s have
    /// passed. After "wait &lt;ms&gt;" it also waits out at least that delay before printing.
    /// </summary>
    static class Program
    {
        public static readonly MainLoop Loop = new MainLoop();
        public static TextWriter Out;
        static readonly BlockingCollection<string> Commands = new BlockingCollection<string>();

        static int Main(string[] args)
        {
            Out = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            // The screen owns standard output; what the app prints goes to standard error.
            Console.SetOut(Console.Error);
            var script = args.Length == 2 && args[0] == "--script" ? args[1] : null;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Out.WriteLine("!! exception: " + Describe(e.ExceptionObject as Exception));
            SynchronizationContext.SetSynchronizationContext(Loop);
            HttpWatch.Start();
            Loop.AfterItem = Emulator.AfterItem;

            // The platform's dialogs.
            MessagingCenter.Subscribe<Page, AlertArguments>(Loop, Page.AlertSignalName, (page, alert) => Ui.Dialogs.Add(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Loop, Page.ActionSheetSignalName, (page, sheet) => Ui.Dialogs.Add(sheet));

            var launcher = typeof(Sydavex.Droid.MainActivity).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Loop.Post(_ => Activity.Launch(launcher, null), null);

            var reader = new Thread(() =>
            {
                using (var input = script != null ? new StreamReader(script) : new StreamReader(Console.OpenStandardInput()))
                    for (string line; (line = input.ReadLine()) != null;)
                        if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                            Commands.Add(line.Trim());
                Commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var due = DateTime.UtcNow;
            var notBefore = due;
            var screenDue = true;
            while (true)
            {
                if (Loop.RunOne(20))
                    continue;
                var now = DateTime.UtcNow;
                if (screenDue)
                {
                    var quiet = Loop.Pending == 0 && HttpWatch.InFlight == 0 && now - Loop.LastRun > TimeSpan.FromMilliseconds(300) && now - HttpWatch.LastChange > TimeSpan.FromMilliseconds(300);
                    if (now >= notBefore && (quiet || now - due > TimeSpan.FromSeconds(15)))
                    {
                        Out.WriteLine(Ui.Screen());
                        screenDue = false;
                    }
                    continue;
                }
                if (Commands.TryTake(out var command))
                {
                    Out.WriteLine("> " + command);
                    if (command == "quit")
                        break;
                    MainLoop.Run(() => Touch.Do(command));
                    MainLoop.Run(Loop.AfterItem);
                    Loop.LastRun = due = DateTime.UtcNow;
                    // For example, "wait 500" sets notBefore to 500 ms after the command, so the
                    // screen is never printed earlier; any other command leaves notBefore at due.
                    notBefore = command.StartsWith("wait ") && int.TryParse(command.Substring(5), out var ms) ? due.AddMilliseconds(ms) : due;
                    screenDue = true;
                }
                else if (Commands.IsCompleted)
                    break;
            }
            Out.Flush();
            Environment.Exit(0);
            return 0;
        }

        public static void Report(Exception ex)
        {
            Out.WriteLine("!! exception: " + Describe(ex));
        }

        static string Describe(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            var at = ex?.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("Sydavex"));
            return ex == null ? "(unknown)" : Ui.Esc(ex.GetType().Name + ": " + ex.Message + (at != null ? " " + at : ""));
        }
    }
}
