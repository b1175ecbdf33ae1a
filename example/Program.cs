// The start: a short host that does the engine's part for agen. It gives agen its texture,
// calls Awake and Start, then runs frames (Update, then OnGUI) as the commands on standard input say.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Run(Console.In, Console.Out);
    }

    /// <summary>
    /// Runs the commands in input until it ends or agen asks to quit, and returns the agen it ran.
    /// </summary>
    public static agen Run(TextReader input, TextWriter output)
    {
        Screen.width = 1280;
        Screen.height = 720;
        Application.quitRequested = false;
        agen a = new agen();
        a.m_tex = new Texture2D(agen.m_w, agen.m_h);
        Call(a, "Awake");
        Call(a, "Start");
        Stopwatch clock = Stopwatch.StartNew();
        bool click = false;
        string key = null;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            if (command == "frames" && words.Length == 2)
            {
                int n = int.Parse(words[1]);
                for (int f = 0; f < n; f++)
                {
                    Time.deltaTime = (float)clock.Elapsed.TotalSeconds;
                    clock.Restart();
                    Input.buttonDown = click ? 0 : -1;
                    Input.keyHeld = key;
                    click = false;
                    key = null;
                    Call(a, "Update");
                    Call(a, "OnGUI");
                    if (Application.quitRequested)
                    {
                        output.WriteLine("quit");
                        return a;
                    }
                }
            }
            else if (command == "click" && words.Length == 1)
            {
                click = true;
            }
            else if (command == "mouse" && words.Length == 3)
            {
                Input.mousePosition = new Vector3
                {
                    x = float.Parse(words[1], CultureInfo.InvariantCulture),
                    y = float.Parse(words[2], CultureInfo.InvariantCulture)
                };
            }
            else if (command == "key" && words.Length == 2)
            {
                key = words[1];
            }
            else if (command == "save" && words.Length == 2)
            {
                Save(a.m_tex, words[1]);
                output.WriteLine("saved " + words[1] + ": " + GUI.lastLabel);
            }
            else
            {
                output.WriteLine("not a command: " + line);
            }
        }
        return a;
    }

    static void Call(agen a, string method)
    {
        typeof(agen).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(a, null);
    }

    /// <summary>
    /// Writes the texture as a binary PPM, canvas row 0 first.
    /// </summary>
    static void Save(Texture2D tex, string file)
    {
        Color32[] pixels = tex.GetPixels32();
        string header = "P6\n" + agen.m_w + " " + agen.m_h + "\n255\n";
        byte[] data = new byte[header.Length + pixels.Length * 3];
        System.Text.Encoding.ASCII.GetBytes(header, 0, header.Length, data, 0);
        for (int i = 0; i < pixels.Length; i++)
        {
            data[header.Length + i * 3] = pixels[i].r;
            data[header.Length + i * 3 + 1] = pixels[i].g;
            data[header.Length + i * 3 + 2] = pixels[i].b;
        }
        File.WriteAllBytes(file, data);
    }
}
