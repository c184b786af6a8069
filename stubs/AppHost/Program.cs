// Stand-in for the phone that runs the app: a console program. It reads commands from standard
// input (typed by hand or piped from a file) and prints the screen after each one.
//   --data DIR    the app's data folder, where its SQLite file lives
//   --server URL  the backend server (the app's SessionHelper.SERVER_URL)
using System;
using System.IO;
using AccessControl.Helpers;
using AppHost;

string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AccessControl");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    if (args[i] == "--server") SessionHelper.SERVER_URL = args[i + 1];
}
Console.WriteLine("Comandos: " + Host.Commands);
using Host host = new Host(data, Console.Out);
host.PrintScreen();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim() == "") continue;
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    host.Run(line);
}
