/*
 * Client for the server's mobile endpoints. Each method builds a path and query string, fetches it
 * through HttpService and turns the JSON reply into model objects, while the two Update methods
 * post local data back. String arguments are escaped with Uri.EscapeDataString, with null sent as
 * an empty value, and numeric ids are appended as they are. An empty reply body becomes null for
 * single objects and an empty list for collections. HTTP failures are not caught here, so they
 * reach the caller as exceptions from HttpService.
 */
using AccessControl.Helpers;
using AccessControl.Model;
using AccessControl.SQL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace AccessControl.Services
{
    public class EventoService
    {
        public EventoService() { }

        /// <summary>
        /// Sends both credentials as escaped query values. An empty body returns null; otherwise
        /// the JSON is mapped onto a Usuario.
        /// </summary>
        public async static Task<Usuario> Login(string username, string password)
        {
            string response = await HttpService.DoGet("/mobile/auth/login?email=" + Uri.EscapeDataString(username ?? "") + "&password=" + Uri.EscapeDataString(password ?? ""));

            if (response == "")
            {
                return null;
            }

            // NullValueHandling.Ignore skips JSON nulls, so those properties keep their C#
            // defaults. A body of just null deserializes to null.
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            Usuario result = JsonConvert.DeserializeObject<Usuario>(response, jsonSettings);

            return result;
        }

        public async static Task<List<Evento>> FindEventosBy(string username)
        {
            string response = await HttpService.DoGet("/mobile/eventos/findBy?username=" + Uri.EscapeDataString(username ?? ""));

            if (response == "")
            {
                return new List<Evento>();
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            List<Evento> result = JsonConvert.DeserializeObject<List<Evento>>(response, jsonSettings);

            return result;
        }

        /// <summary>
        /// Reads e.id directly, so a null event throws before any request is made. SyncHelper
        /// passes the selected event here.
        /// </summary>
        public async static Task<ConfiguracionCampos> FindConfiguracionCamposBy(Evento e)
        {
            string response = await HttpService.DoGet("/mobile/eventcheckin/findConfiguracion?evento=" + e.id);

            if (response == "")
            {
                return null;
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            ConfiguracionCampos result = JsonConvert.DeserializeObject<ConfiguracionCampos>(response, jsonSettings);

            return result;
        }

        public async static Task<List<ListaBlanca>> FindListaBlancaBy(Evento evento)
        {
            string response = await HttpService.DoGet("/mobile/accesscontrol/findListaBlancaBy?evento=" + evento.id);

            if (response == "")
            {
                return new List<ListaBlanca>();
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            List<ListaBlanca> result = JsonConvert.DeserializeObject<List<ListaBlanca>>(response, jsonSettings);

            return result;
        }

        public async static Task<List<Puerta>> FindPuertasBy(Evento e)
        {
            string response = await HttpService.DoGet("/mobile/accesscontrol/findPuertasBy?evento=" + e.id);

            if (response == "")
            {
                return new List<Puerta>();
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            List<Puerta> eventos = JsonConvert.DeserializeObject<List<Puerta>>(response, jsonSettings);

            return eventos;
        }

        public async static Task<List<Contacto>> FindContactosBy(Evento e)
        {
            // Also sends the device id from SessionHelper.GetUUID with the event id. SyncHelper
            // stores the result after clearing the local contacts.
            string response = await HttpService.DoGet("/mobile/contactos/findRegisterDeviceBy?evento=" + e.id + "&deviceId=" + SessionHelper.GetUUID());

            if (response == "")
            {
                return new List<Contacto>();
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            List<Contacto> contactos = JsonConvert.DeserializeObject<List<Contacto>>(response, jsonSettings);

            return contactos;
        }

        public async static Task<Lectura> FindLecturaBy(Contacto contacto, Puerta puerta, bool entrada)
        {
            // entrada is appended through bool.ToString, so the query carries "True" or "False".
            // For example, contacto 5, puerta 2 and entrada true give
            // contacto=5&puerta=2&entrada=True.
            string response = await HttpService.DoGet("/mobile/accesscontrol/findLecturaBy?contacto=" + contacto.id + "&puerta=" + puerta.id + "&entrada=" + entrada);

            if (response == "")
            {
                return null;
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            Lectura lectura = JsonConvert.DeserializeObject<Lectura>(response, jsonSettings);

            return lectura;
        }

        public async static Task<Contacto> FindContactoByIdentifier(string code, Evento evento)
        {
            // The scanned code is escaped, so characters such as '&' or '@' cannot break the query
            // string.
            string response = await HttpService.DoGet("/mobile/accesscontrol/findContactoByIdentifier?identifier=" + Uri.EscapeDataString(code ?? "") + "&evento=" + evento.id);

            if (response == "")
            {
                return null;
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
            Contacto lectura = JsonConvert.DeserializeObject<Contacto>(response, jsonSettings);

            return lectura;
        }

        /// <summary>
        /// Wraps the list as {"lecturas":[...]} before posting. The reply text is not read; true
        /// comes back whenever DoPost completes, and any failure arrives as DoPost's exception.
        /// SyncHelper relies on this before deleting local readings.
        /// </summary>
        public async static Task<bool> Update(List<Lectura> lecturas)
        {
            string stringData = "{\"lecturas\":" + JsonConvert.SerializeObject(lecturas) + "}";

            string response = await HttpService.DoPost("/mobile/accesscontrol/sincronizar", stringData);

            return true;
        }

        /// <summary>
        /// Posts the contact as {"contacto":{...}} with the username escaped into the query. Like
        /// the other Update, it returns true unless DoPost throws.
        /// </summary>
        public async static Task<bool> Update(Contacto contacto, string username)
        {
            string stringData = "{\"contacto\":" + JsonConvert.SerializeObject(contacto) + "}";

            string response = await HttpService.DoPost("/mobile/contactos/update?usuario=" + Uri.EscapeDataString(username ?? ""), stringData);

            return true;
        }
    }
}
