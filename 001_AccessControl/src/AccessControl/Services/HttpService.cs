/*
 * Sends GET and POST requests to paths appended to SessionHelper.SERVER_URL and returns the
 * response body as a string, using a new HttpClient with a 20-second timeout for each call. A
 * non-success status becomes an exception whose message is the first API-ERROR header value when
 * it is present and non-empty, or else the status code and reason phrase. DoPost also catches
 * every exception and rewraps it with a fixed Spanish prefix, while DoGet lets exceptions
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using AccessControl.Helpers;
using Newtonsoft.Json;

namespace AccessControl.Services
{
    public class HttpService
    {
        public static async Task<string> DoGet(string url)
        {
            // Callers pass only the path and query, and the base URL is prepended here.
            url = SessionHelper.SERVER_URL + url;

            TimeSpan timeout = new TimeSpan(0, 0, 20);
            HttpClient client = new HttpClient() { Timeout = timeout, BaseAddress = new Uri(url) };
            HttpResponseMessage message = await client.GetAsync(url);

            if (!message.IsSuccessStatusCode)
            {
                string error = null;
                IEnumerable<string> values;
                if (message.Headers.TryGetValues("API-ERROR", out values))
                {
                    error = values.FirstOrDefault();
                }

                if (error != null && error != "")
                {
                    throw new Exception(error);
                }
                // Example: a 404 with no API-ERROR header gives the message "404 Not Found".
                throw new Exception((int)message.StatusCode + " " + message.ReasonPhrase);
            }

            return message.Content.ReadAsStringAsync().Result;
        }

        public static async Task<string> DoPost(string url, string jsonData)
        {
            url = SessionHelper.SERVER_URL + url;

            try
            {
                HttpContent contentPost = new StringContent(jsonData, Encoding.UTF8, "application/json");

                TimeSpan timeout = new TimeSpan(0, 0, 20);
                // The body's content type is set on the StringContent. The "contentType" entry
                // here is sent as a separate custom request header.
                HttpClient client = new HttpClient
                {
                    Timeout = timeout,
                    BaseAddress = new Uri(url),
                    DefaultRequestHeaders = { { "contentType", "application/json; charset=utf-8" } }
                };

                HttpResponseMessage message = await client.PostAsync(url, contentPost);

                if (!message.IsSuccessStatusCode)
                {
                    string error = null;
                    IEnumerable<string> values;
                    if (message.Headers.TryGetValues("API-ERROR", out values))
                    {
                        error = values.FirstOrDefault();
                    }

                    if (error != null && !error.Equals(""))
                    {
                        throw new Exception(error);
                    }
                    throw new Exception((int)message.StatusCode + " " + message.ReasonPhrase);
                }

                

                return message.Content.ReadAsStringAsync().Result;
            }
            catch (Exception exc)
            {
                // This also catches the API-ERROR and status exceptions thrown above, so their
                // text ends up inside the square brackets.
                throw new Exception("Error llamando al servicio, por favor verifique el servidor [" + exc.Message + "]");
            }

            
        }
    }
}
