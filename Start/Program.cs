// The start: does the host's part for the scripts (Unity would load scene "Base" and run its frames).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();

    public static int Main(string[] args)
    {
        BaseScene.Build();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                commands.Enqueue(line);
        }) { IsBackground = true };
        reader.Start();

        const float frame = 1f / 30f;
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The commands are the frame's input, after its Starts. A finger does one thing at a time: the next
            // command waits until it is up (a tap lifts in the next frame, a drag at its end).
            Engine.Frame((float)(now - last), () =>
            {
                string command;
                while (UICamera.touchCount == 0 && commands.TryDequeue(out command))
                    Commands.Run(command);
            });
            last = now;
            double wait = frame - (clock.Elapsed.TotalSeconds - now);
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        return 0;
    }
}
