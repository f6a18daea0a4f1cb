using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using ObnoLin.Services;
using Phone;

namespace ObnoLin.Headless
{
    /// <summary>
    /// The app's platform project for this machine, as MainActivity is on Android: it starts App
    /// on the phone stand-in, with the link that opened the app as its first argument.
    /// </summary>
    public static class Program
    {
        public static string DataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ObnoLin");

        public static PhoneDevice Start(string[] args, TextWriter output = null)
        {
            var phone = new PhoneDevice(DataFolder, output);
            LaunchUriService.LaunchUri = args.Length > 0 ? args[0] : null;
            phone.Start(() => new App());
            return phone;
        }

        public static void Main(string[] args)
        {
            var phone = Start(args, Console.Out);
            Console.WriteLine("tap X | type TEXT | back | scan TEXT | quit");

            var lines = new BlockingCollection<string>();
            // Read from the raw input: Console.ReadLine would hold the console while output waits.
            var input = new StreamReader(Console.OpenStandardInput());
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Add(line);
                    phone.MainThread.Enqueue(() => { });
                }
                lines.CompleteAdding();
                phone.MainThread.Enqueue(() => { });
            }) { IsBackground = true }.Start();

            while (!phone.Ended)
            {
                phone.RunUntil(() => lines.Count > 0 || lines.IsCompleted, TimeSpan.FromDays(1));
                if (lines.TryTake(out var line))
                {
                    Console.WriteLine("> " + line);
                    try
                    {
                        phone.Command(line);
                    }
                    catch (InvalidOperationException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
            }
        }
    }
}
