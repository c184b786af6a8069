// Stand-in for the app's backend server: starts it on 127.0.0.1, by default at the port that the
// app's SessionHelper.SERVER_URL names; --port N changes it, --data FILE names another data file.
using System;
using System.IO;
using BackendServer;

string puerto = "5080", datos = Path.Combine(AppContext.BaseDirectory, "datos.json");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") puerto = args[i + 1];
    if (args[i] == "--data") datos = args[i + 1];
}
var app = Servidor.Crear("http://127.0.0.1:" + puerto, datos);
Console.WriteLine("Servidor en http://127.0.0.1:" + puerto);
app.Run();
