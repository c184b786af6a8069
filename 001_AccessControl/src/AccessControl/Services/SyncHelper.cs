/*
 * Runs one sync pass for the selected event while showing progress in a HUD. It replaces the field
 * configuration, then uploads and deletes the local readings. When download is true, it also
 * replaces the local contacts and ListaBlanca rows with the server's lists. Any exception stops
 * the remaining steps and reaches the caller, and the HUD is dismissed in finally.
 */
using AccessControl.Model;
using AccessControl.SQL;
using Plugin.Hud;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AccessControl.Services
{
    public class SyncHelper
    {
        public async static Task<bool> Sync(DatabaseManager db, bool download)
        {
            var hud = CrossHud.Current;

            try
            {
                Evento e = db.FindEventoSeleccionado();

                hud.Show("Bajando configuración de campos");

                // The table is cleared before the request, so an empty server reply leaves it with
                // no rows.
                db.RemoveAll<ConfiguracionCampos>();
                ConfiguracionCampos cc = await EventoService.FindConfiguracionCamposBy(e);
                if (cc != null)
                {
                    db.Save(cc);
                }

                hud.Show("Subiendo lecturas locales");

                List<Lectura> lecturas = db.FindLecturas();
                if (lecturas.Count > 0)
                {
                    await EventoService.Update(lecturas);

                    // Readings are deleted only after Update returns, so a failed upload keeps
                    // them for the next sync.
                    db.RemoveAll<Lectura>();
                }

                if (download)
                {
                    hud.Show("Sincronizando contactos");

                    List<Contacto> contactos = await EventoService.FindContactosBy(e);
                    hud.Show(contactos.Count + " contactos encontrados");

                    // Contacts are cleared only after the fetch succeeds, so a failed request
                    // leaves the old contacts in place.
                    db.RemoveAll<Contacto>();

                    foreach (Contacto c in contactos)
                    {
                        db.Save(c);
                    }

                    hud.Show("Sincronizando lista blanca");

                    List<ListaBlanca> listaBlanca = await EventoService.FindListaBlancaBy(e);
                    hud.Show(listaBlanca.Count + " registros encontrados en lista blanca");

                    db.RemoveAll<ListaBlanca>();

                    foreach (ListaBlanca c in listaBlanca)
                    {
                        db.Save(c);
                    }
                }
                

                hud.ShowSuccess("Contactos sincronizados con éxito");
                hud.Dismiss();

                return true;
            }
            finally
            {
                hud.Dismiss();
            }
        }
    }
}
