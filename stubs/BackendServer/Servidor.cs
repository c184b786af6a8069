// Stand-in for the app's backend server, which can't be had here. It serves the routes that the
// app's EventoService calls, computed from the data in datos.json; readings and contact changes
// are kept in memory while it runs. A request that fails answers a non-success status with the
// reason in the API-ERROR header, which the app's HttpService reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace BackendServer
{
    /// <summary>
    /// Builds the web application without starting it. Its handlers read the parsed data file, and
    /// one lock guards both the list of readings and the contact array. The first middleware turns
    /// an ArgumentException into status 400 and any other exception into 500. Examples of an
    /// ArgumentException are a missing or non-numeric query parameter, or an unknown event or
    /// contact. A lookup that finds nothing, and every post, is answered with an empty text body
    /// rather than JSON.
    /// </summary>
    public static class Servidor
    {
        public static WebApplication Crear(string url, string archivoDatos)
        {
            JsonObject datos = JsonNode.Parse(File.ReadAllText(archivoDatos)).AsObject();
            List<JsonObject> lecturas = new List<JsonObject>();
            object cerrojo = new object();

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            WebApplication app = builder.Build();

            app.Use(async (context, next) =>
            {
                try
                {
                    await next(context);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = ex is ArgumentException ? 400 : 500;
                    context.Response.Headers["API-ERROR"] = ex.Message;
                }
            });

            IEnumerable<JsonObject> Lista(string nombre) => datos[nombre].AsArray().Select(n => n.AsObject());
            IEnumerable<JsonObject> DelEvento(string nombre, HttpRequest req)
            {
                int evento = Entero(req, "evento");
                if (!Lista("eventos").Any(e => (int)e["id"] == evento))
                    throw new ArgumentException("El evento " + evento + " no existe");
                return Lista(nombre).Where(n => (int)n["idEvento"] == evento);
            }
            IResult Json(object valor) => valor == null ? Results.Text("") : Results.Text(JsonSerializer.Serialize(valor), "application/json");
            JsonObject Sin(JsonObject o, params string[] claves)
            {
                JsonObject copia = o.DeepClone().AsObject();
                foreach (string clave in claves) copia.Remove(clave);
                return copia;
            }
            bool EnListaBlanca(JsonObject contacto) => Lista("listaBlanca").Any(b =>
                (int)b["idEvento"] == (int)contacto["idEvento"] && (string)b["codigo"] == (string)contacto["codigoIdentificacion"]);

            app.MapGet("/mobile/auth/login", (string email, string password) =>
                Json(Lista("usuarios").FirstOrDefault(u => (string)u["username"] == email && (string)u["password"] == password)));

            app.MapGet("/mobile/eventos/findBy", (string username) =>
                Json(Lista("eventos").Where(e => e["usuarios"].AsArray().Any(u => (string)u == username)).Select(e => Sin(e, "usuarios")).ToList()));

            app.MapGet("/mobile/eventcheckin/findConfiguracion", (HttpRequest req) =>
                Json(DelEvento("configuraciones", req).FirstOrDefault()));

            app.MapGet("/mobile/accesscontrol/findPuertasBy", (HttpRequest req) =>
                Json(DelEvento("puertas", req).Select(p => Sin(p, "idEvento")).ToList()));

            app.MapGet("/mobile/contactos/findRegisterDeviceBy", (HttpRequest req) =>
                Json(DelEvento("contactos", req).ToList()));

            app.MapGet("/mobile/accesscontrol/findListaBlancaBy", (HttpRequest req) =>
                Json(DelEvento("listaBlanca", req).Select(b => Sin(b, "idEvento")).ToList()));

            app.MapGet("/mobile/accesscontrol/findContactoByIdentifier", (HttpRequest req, string identifier) =>
                Json(DelEvento("contactos", req).FirstOrDefault(c => (string)c["codigoIdentificacion"] == identifier)));

            // The app's own offline rule: the contact's latest reading at the door counts when it
            // has the asked direction; a whitelisted contact never counts as read.
            app.MapGet("/mobile/accesscontrol/findLecturaBy", (HttpRequest req) =>
            {
                int contacto = Entero(req, "contacto"), puerta = Entero(req, "puerta");
                bool entrada = bool.Parse(req.Query["entrada"]);
                JsonObject c = Lista("contactos").FirstOrDefault(x => (int)x["id"] == contacto)
                    ?? throw new ArgumentException("El contacto " + contacto + " no existe");
                lock (cerrojo)
                {
                    JsonObject ultima = lecturas.LastOrDefault(l => (int)l["idContacto"] == contacto && (int)l["idPuerta"] == puerta);
                    return Json(ultima != null && (bool)ultima["entrada"] == entrada && !EnListaBlanca(c) ? ultima : null);
                }
            });

            app.MapPost("/mobile/accesscontrol/sincronizar", async (HttpRequest req) =>
            {
                JsonNode cuerpo = await JsonNode.ParseAsync(req.Body);
                lock (cerrojo)
                {
                    foreach (JsonNode lectura in cuerpo["lecturas"].AsArray())
                        lecturas.Add(lectura.DeepClone().AsObject());
                }
                return Json(null);
            });

            app.MapPost("/mobile/contactos/update", async (HttpRequest req) =>
            {
                JsonObject nuevo = (await JsonNode.ParseAsync(req.Body))["contacto"].AsObject();
                JsonArray contactos = datos["contactos"].AsArray();
                lock (cerrojo)
                {
                    int i = contactos.ToList().FindIndex(c => (int)c["id"] == (int)nuevo["id"]);
                    if (i < 0) throw new ArgumentException("El contacto " + nuevo["id"] + " no existe");
                    JsonObject contacto = contactos[i].AsObject();
                    foreach (KeyValuePair<string, JsonNode> campo in nuevo)
                        if (campo.Key.StartsWith("campo")) contacto[campo.Key] = campo.Value?.DeepClone();
                }
                return Json(null);
            });

            return app;
        }

        static int Entero(HttpRequest req, string nombre)
        {
            if (!int.TryParse(req.Query[nombre], out int valor))
                throw new ArgumentException("Falta el parametro " + nombre);
            return valor;
        }
    }
}
