/*
 * Drives the app one console command at a time and checks the screen text it returns, together
 * with what the local SQLite store and the server then hold. Each test builds its own server and
 * host in the constructor. The server's address is written into the static
 * SessionHelper.SERVER_URL before the host is made, so both the app and LecturaEnServidor call
 * that instance. Most tests first walk the pages with Login and Control, then feed codes with the
 * scan and zebra commands. The key that ends a started device is today's day and month: on 5 March
 * it is 0503, and tomorrow's key is refused.
 */
using System;
using System.IO;
using System.Linq;
using AccessControl.Helpers;
using AccessControl.Model;
using AccessControl.Services;
using AccessControl.SQL;
using AppHost;
using BackendServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace AccessControl.Tests
{
    // Each test runs the app through its pages, as App and the console host join them, against the
    // server replacement on a free loopback port and a fresh SQLite file.
    public class AppTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// server and its own in-memory readings.
        /// </summary>
        readonly WebApplication servidor;
        /// <summary>
        /// The same folder is handed to every Host made in a test, so a host created again finds
        /// what the earlier one stored.
        /// </summary>
        readonly string datos = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// This is not readonly because the first test disposes the host and builds another on the
        /// same folder to imitate restarting the app.
        /// </summary>
        Host host;
        /// <summary>
        /// The middleware reads this on every request, so setting it partway through a test affects
        /// only the posts sent after that point.
        /// </summary>
        bool subidasFallan;

        public AppTests()
        {
            // Port 0 lets the operating system choose a free port; the address actually bound is
            // read back from Urls once the server has started.
            servidor = Servidor.Crear("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "datos.json"));
            // Once a test sets subidasFallan, every upload is answered with a failure status and no error header.
            servidor.Use((context, next) => subidasFallan && context.Request.Method == "POST" ? Results.StatusCode(503).ExecuteAsync(context) : next(context));
            // The constructor waits for the server so that Urls already holds the bound address on
            // the next line.
            servidor.StartAsync().Wait();
            SessionHelper.SERVER_URL = servidor.Urls.First();
            // TextWriter.Null drops whatever the host writes on its own; the tests read screens
            // only from what Run returns.
            host = new Host(datos, TextWriter.Null);
        }

        public void Dispose()
        {
            host.Dispose();
            servidor.StopAsync().Wait();
        }

        /// <summary>
        /// Runs the commands in order and joins the text each returns, so an assertion sees every
        /// screen shown on the way and not only the last. For example, "tap SIGUIENTE", "back"
        /// still contains the Puertas header.
        /// </summary>
        string Do(params string[] comandos) => string.Concat(comandos.Select(host.Run));

        string Login(string usuario = "portero", string clave = "1234") =>
            Do("type txtUsuario=" + usuario, "type txtPassword=" + clave, "tap LOGIN");

        /// <summary>
        /// Walks Login, Eventos, Puertas and Configuración: the first COMENZAR leaves the door list
        /// and the second starts the device. The online switch starts on and autosave starts off,
        /// so each is toggled only when the wanted value differs. Only the last screen is returned.
        /// </summary>
        string Control(bool online, string usuario = "portero", string clave = "1234", string evento = "Congreso de Medicina", string puerta = "Puerta Norte", bool autoguardado = false)
        {
            Login(usuario, clave);
            Do("pick " + evento, "tap SIGUIENTE", "pick " + puerta);
            Do("tap COMENZAR", "type txtUuidAlias=Acceso 1");
            if (!online) Do("toggle swOnline");
            if (autoguardado) Do("toggle swAutoguardado");
            return Do("tap COMENZAR");
        }

        /// <summary>
        /// A new DatabaseManager is built on every use of Db.
        /// </summary>
        static DatabaseManager Db => new DatabaseManager();

        /// <summary>
        /// This asks the server through the app's own EventoService and blocks on the result; null
        /// means the contact's latest reading at that door is missing, has the other direction, or
        /// belongs to a whitelisted contact.
        /// </summary>
        static Lectura LecturaEnServidor(int contacto, int puerta, bool entrada) =>
            EventoService.FindLecturaBy(new Contacto { id = contacto }, new Puerta { id = puerta }, entrada).Result;

        /// <summary>
        /// The fields are separated by @; the fifth, 20111222, is the document number, which is
        /// read alone as a zebra code further down.
        /// </summary>
        const string DniJuan = "00123456789@PEREZ@JUAN@M@20111222@A@15/03/1980@01/02/2015";

        [Fact]
        public void StartShowsTheLoginAndAStartedDeviceOpensTheControlScreen()
        {
            // An empty command is used here only to read the current screen.
            Assert.StartsWith("=== Login ===", Do(""));
            Control(online: false);
            // Disposing the host and building another on the same folder imitates restarting the
            // app; the stored started flag takes it straight to Control.
            host.Dispose();

            host = new Host(datos, TextWriter.Null);

            Assert.StartsWith("=== Control ===", Do(""));
        }

        [Fact]
        public void LoginAlertsEmptyFieldsAndWrongCredentialsAndStoresTheUser()
        {
            // The typed fields keep their values between commands, so the third check changes only
            // the password.
            Assert.Contains("Debe ingresar el usuario", Do("tap LOGIN"));
            Assert.Contains("Debe ingresar la clave", Do("type txtUsuario=portero", "tap LOGIN"));
            Assert.Contains("Usuario o clave incorrectos", Do("type txtPassword=mal", "tap LOGIN"));

            string eventos = Do("type txtPassword=1234", "tap LOGIN");

            Assert.Contains("=== Eventos ===", eventos);
            Assert.Equal("portero", Db.FindUsuario().username);
        }

        [Fact]
        public void EventsAreListedForTheUserSelectedAndLeft()
        {
            string eventos = Login();
            Assert.Contains("1. (evento.png) Congreso de Medicina", eventos);
            // The server lists only the events whose user list names the logged-in user, and this
            // event is not given to portero.
            Assert.DoesNotContain("Feria del Libro", eventos);
            Assert.Contains("Debe seleccionar un evento", Do("tap SIGUIENTE"));
            Assert.Contains("Congreso de Medicina (check.png)", Do("pick 1"));
            // "back" leaves Puertas again, yet the Puertas header is still found because Do keeps
            // every screen.
            Assert.Contains("=== Puertas ===", Do("tap SIGUIENTE", "back"));

            Assert.Contains("¿Desea salir?", Do("tap SALIR"));
            Assert.Contains("=== Eventos ===", Do("no"));
            // Confirming SALIR returns to Login and removes the stored user.
            Assert.Contains("=== Login ===", Do("tap SALIR", "yes"));
            Assert.Null(Db.FindUsuario());
        }

        [Fact]
        public void DoorsOfTheSelectedEventAreListedAndOneIsChosen()
        {
            Login("supervisor", "abcd");
            string puertas = Do("pick Feria del Libro", "tap SIGUIENTE");
            Assert.Contains("1. (puerta.png) Acceso Principal", puertas);
            Assert.DoesNotContain("Puerta Norte", puertas);
            Assert.Contains("Debe seleccionar una puerta", Do("tap COMENZAR"));

            Assert.Contains("=== Configuración ===", Do("pick 1", "tap COMENZAR"));
            Assert.Equal("Acceso Principal", Db.FindPuertaSeleccionada().descripcion);
            Assert.Contains("=== Puertas ===", Do("tap VOLVER"));
        }

        [Fact]
        public void SettingsOfflineStoreThemUploadReadingsAndDownloadContacts()
        {
            Login();
            // A reading is left in the store before the device starts; starting it uploads and
            // clears the store, which the checks below show.
            Db.Save(new Lectura { idContacto = 2, idPuerta = 2, entrada = true, fechaLectura = "12/12/2026 09:00:00", idEvento = 1, username = "portero" });

            string control = Control(online: false, autoguardado: true);

            Assert.Contains("=== Control ===", control);
            ConfiguracionLocal configuracion = Db.FindConfiguracionLocal();
            // The store keeps the switches as integers: online 0 because it was toggled off,
            // autosave 1, and started 1.
            Assert.Equal(new object[] { "Acceso 1", 0, 1, 1 }, new object[] { configuracion.alias, configuracion.online, configuracion.autoguardado, configuracion.iniciado });
            Assert.Equal("Empresa", Db.FindConfiguracionCampos().nombreCampo3);
            Assert.Empty(Db.FindLecturas());
            Assert.NotNull(LecturaEnServidor(2, 2, true));
            // An offline start downloads the event's contacts into the store; the data file holds
            // three of them for event 1.
            Assert.Equal(3, Db.GetTotalContactos());
        }

        [Fact]
        public void SettingsOnlineDownloadTheFieldsAndDropLocalContacts()
        {
            Control(online: false);
            // Ending with today's key goes back to Configuración with the online switch still off,
            // so it is toggled before starting again.
            Do("doubletap", "type txtClave=" + DateTime.Now.ToString("ddMM"), "tap ACEPTAR");

            string control = Do("toggle swOnline", "tap COMENZAR");

            Assert.Contains("=== Control ===", control);
            Assert.DoesNotContain("[sync.png]", control);
            // Starting online removes the contacts held locally, while the field names are still
            // downloaded.
            Assert.Equal(0, Db.GetTotalContactos());
            Assert.Equal("Nombre", Db.FindConfiguracionCampos().nombreCampo1);
        }

        [Fact]
        public void ReadingADniWithTheCameraOnlineShowsTheContactsFields()
        {
            Control(online: true);
            Assert.Contains("=== Configuración ===", Do("tap LEER"));

            string control = Do("scan " + DniJuan);

            Assert.Contains("=== Control ===", control);
            Assert.Contains("Lectura correcta", control);
            // Carriage returns are removed so that the expected text matches with either line
            // ending.
            Assert.Contains("Nombre : Juan Pérez\nFila 3\nEmpresa : Clínica Norte\nMédico\n", control.Replace("\r", ""));
            // The zebra command sends a plain code as the hardware reader would, with no camera
            // page involved.
            Assert.Contains("María Gómez", Do("zebra ENT-0042"));
        }

        [Fact]
        public void ReadingAPlainCodeWithTheZebraOfflineShowsTheContact()
        {
            Control(online: false);

            string control = Do("zebra ENT-0042");

            Assert.Contains("Lectura correcta", control);
            Assert.Contains("Nombre : María Gómez", control);
            Assert.Contains("El contacto no existe", Do("zebra NO-EXISTE"));
        }

        [Fact]
        public void SavingOnlineSendsTheReadingAndTheSameDoorAndDirectionReadsAsAlreadyRead()
        {
            Control(online: true);
            Assert.Contains("Debe leer un contacto primero", Do("tap GUARDAR"));

            Do("zebra ENT-0042", "tap GUARDAR");

            // ENT-0042 is contact 2 and Puerta Norte is door 1, and the reading was taken as an
            // entry.
            Assert.True(LecturaEnServidor(2, 1, true).entrada);
            // Reading the same contact again at the same door and in the same direction is
            // refused, and GUARDAR is disabled.
            Assert.Contains("Contacto ya leído en esta puerta", Do("zebra ENT-0042"));
            Assert.Contains("[GUARDAR] (desactivado)", Do("zebra ENT-0042"));
            // After LIMPIAR, the direction button switches to exit. The latest stored reading is
            // an entry, so the read is correct. Once the exit is saved it becomes the latest, and
            // switching back with SALIDA makes an entry read correct again.
            Assert.Contains("Lectura correcta", Do("tap LIMPIAR", "tap ENTRADA", "zebra ENT-0042"));
            Assert.Contains("Contacto ya leído", Do("tap GUARDAR", "zebra ENT-0042"));
            Assert.Contains("Lectura correcta", Do("tap SALIDA", "zebra ENT-0042"));

            subidasFallan = true;
            // The 503 from the middleware reaches the app as a failed upload, and the alert is
            // shown.
            Assert.Contains("Error grabando lectura", Do("tap LIMPIAR", "zebra ENT-0042", "tap GUARDAR"));
        }

        [Fact]
        public void SavingOfflineStoresTheReadingInTheLocalStore()
        {
            Control(online: false);
            // The DNI matches contact 1. Tapping ENTRADA switches to exit, which is why the stored
            // reading has entrada false.
            Do("zebra " + DniJuan, "tap ENTRADA", "tap GUARDAR");

            Lectura lectura = Db.FindLecturas().Single();
            Assert.Equal(new object[] { 1, 1, false, "portero" }, new object[] { lectura.idContacto, lectura.idPuerta, lectura.entrada, lectura.username });
            // The document number alone finds the same contact, and the offline check sees the
            // exit just stored.
            Assert.Contains("Contacto ya leído en esta puerta", Do("zebra 20111222"));
            Assert.Contains("Lectura correcta", Do("tap LIMPIAR", "tap SALIDA", "zebra 20111222"));
        }

        [Fact]
        public void AutosaveSavesEachCorrectReading()
        {
            string control = Control(online: false, autoguardado: true);
            // With autosave on, the GUARDAR button is not offered at all.
            Assert.DoesNotContain("[GUARDAR]", control);

            Do("zebra ENT-0042");

            Assert.Equal(2, Db.FindLecturas().Single().idContacto);
            Assert.Contains("Contacto ya leído", Do("zebra ENT-0042"));

            // Ending the session uploads the stored reading. The zebra read sent after leaving
            // Control is not kept, so the store ends up empty.
            Do("doubletap", "type txtClave=" + DateTime.Now.ToString("ddMM"), "tap ACEPTAR", "zebra ENT-0042");
            Assert.Empty(Db.FindLecturas());
        }

        [Fact]
        public void AWhitelistedContactIsNeverAlreadyRead()
        {
            Control(online: false);
            Do("zebra ENT-0099", "tap GUARDAR");
            Assert.Contains("Lectura correcta", Do("zebra ENT-0099"));

            // The same contact is then checked online, where the server's rule applies instead of
            // the local one.
            Do("doubletap", "type txtClave=" + DateTime.Now.ToString("ddMM"), "tap ACEPTAR", "toggle swOnline", "tap COMENZAR");

            Assert.Contains("Lectura correcta", Do("zebra ENT-0099"));
        }

        [Fact]
        public void TheSyncButtonUploadsReadingsAndRefreshesContacts()
        {
            Control(online: false);
            Do("zebra ENT-0042", "tap GUARDAR");
            // The local contacts are removed so that the check below can show that sync downloads
            // them again.
            Db.RemoveAll<Contacto>();

            Do("tap sync.png");

            Assert.Empty(Db.FindLecturas());
            Assert.NotNull(LecturaEnServidor(2, 1, true));
            Assert.Equal(3, Db.GetTotalContactos());

            Do("zebra ENT-0099", "tap GUARDAR");
            subidasFallan = true;
            Assert.Contains("Error llamando al servicio", Do("tap sync.png"));
            // When the upload fails, the unsent reading stays in the store.
            Assert.Single(Db.FindLecturas());
        }

        [Fact]
        public void FinishingTakesTodaysKeyUploadsAndLeavesTheControlScreen()
        {
            Control(online: false);
            Do("zebra ENT-0042", "tap GUARDAR");
            Assert.Contains("Ingrese la clave para terminar", Do("doubletap"));
            Assert.DoesNotContain("Ingrese la clave", Do("tap CANCELAR"));
            Assert.Contains("La clave ingresada es incorrecta", Do("doubletap", "type txtClave=" + DateTime.Now.AddDays(1).ToString("ddMM"), "tap ACEPTAR"));
            // A second ACEPTAR without a new key is also refused.
            Assert.Contains("La clave ingresada es incorrecta", Do("tap ACEPTAR"));

            Do("type txtClave=" + DateTime.Now.ToString("ddMM"));
            Assert.StartsWith("=== Configuración ===", Do("tap ACEPTAR"));

            // Ending clears the started flag and uploads the stored reading before leaving.
            Assert.Equal(0, Db.FindConfiguracionLocal().iniciado);
            Assert.Empty(Db.FindLecturas());
            Assert.NotNull(LecturaEnServidor(2, 1, true));

            // The same key also ends a session that was started online.
            Do("toggle swOnline", "tap COMENZAR", "doubletap", "type txtClave=" + DateTime.Now.ToString("ddMM"), "tap ACEPTAR");
            Assert.Equal(0, Db.FindConfiguracionLocal().iniciado);
        }

        /// <summary>
        /// This test is async so that it can await EventoService directly instead of blocking on
        /// Result.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task EditingOnlineSendsTheNamedFieldsToTheServer()
        {
            Control(online: true);
            Assert.Contains("Debe leer un contacto primero", Do("tap EDITAR"));
            Do("zebra ENT-0042");
            string formulario = Do("tap EDITAR");
            // The form shows only fields with a name, each followed by its current value; campo2
            // holds Fila 7 and is left out.
            Assert.Contains("Nombre\n: «María Gómez»\nEmpresa\n: «Hospital Sur»\nCategoría", formulario.Replace("\r", ""));
            Assert.DoesNotContain("Fila 7", formulario);

            // Form fields are typed by their names, not by campo numbers.
            Assert.Contains("=== Control ===", Do("type Empresa=Clínica Sur", "type Categoría=Jefa", "tap GUARDAR"));

            Contacto contacto = await EventoService.FindContactoByIdentifier("ENT-0042", new Evento { id = 1 });
            // campo2 keeps its value even though the form never showed it.
            Assert.Equal(new[] { "María Gómez", "Fila 7", "Clínica Sur", "Jefa" }, new[] { contacto.campo1, contacto.campo2, contacto.campo3, contacto.campo4 });
        }

        [Fact]
        public void EditingOfflineUpdatesTheLocalContactAndCancelKeepsIt()
        {
            Control(online: false);
            // CANCELAR drops the typed change, so the stored contact keeps its name.
            Do("zebra ENT-0042", "tap EDITAR", "type Nombre=Otra", "tap CANCELAR");
            Assert.Equal("María Gómez", Db.FindContactoBy("ENT-0042").campo1);

            Do("tap EDITAR", "type Empresa=Clínica Sur", "tap GUARDAR");

            Assert.Equal("Clínica Sur", Db.FindContactoBy("ENT-0042").campo3);
        }

        [Fact]
        public void EditingIsOfferedOnlyWhereTheEventAllowsIt()
        {
            // This event's configuration does not allow editing, yet reads there still work.
            string control = Control(online: true, "supervisor", "abcd", "Feria del Libro", "Acceso Principal");

            Assert.DoesNotContain("[EDITAR]", control);
            Assert.Contains("Ana López", Do("zebra 30999888"));
        }
    }
}
