/*
 * Parses a scanned identity string into a Dni by splitting it on '@' and picking fields by
 * position, with the field count choosing the layout. Bad input is reported through Error and
 * ErrorMessage rather than by exceptions, except that a null string throws on Split.
 */
using System;

namespace AccessControl.Helpers
{
    public class Dni
    {

        public string Apellido { get; set; }
        public string Nombre { get; set; }
        public string Genero { get; set; }
        public string DNI { get; set; }
        public string FechaNacimiento { get; set; }
        /// <summary>
        /// False on success; when true, the name, number, gender and date fields stay null.
        /// </summary>
        public bool Error { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Counts of 8 or 9 share one index map (surname 1, name 2, gender 3, number 4, birth date
        /// 6), and counts of 15 or 17 share another (number 1, surname 4, name 5, birth date 7,
        /// gender 8). Example: "a@b@c@d@e@f@g@h" splits into 8 fields, giving Apellido "b", DNI "e"
        /// and FechaNacimiento "g".
        /// </summary>
        public static Dni getDni(string dataReader)
        {
            Dni dni = new Dni();
            dni.Error = false;

            string[] arrayDatosPersona = dataReader.Split('@');

            // With fewer than 8 fields no layout fits, so this returns before any index is read.
            if (arrayDatosPersona.Length < 8)
            {
                dni.Error = true;
                dni.ErrorMessage = "El DNI leído es inválido";
                return dni;
            }

            if (arrayDatosPersona.Length == 8) // DU
            {
                dni.Apellido = arrayDatosPersona[1].Trim();
                dni.Nombre = arrayDatosPersona[2].Trim();
                dni.Genero = arrayDatosPersona[3].Trim();
                dni.DNI = arrayDatosPersona[4].Trim();
                dni.FechaNacimiento = arrayDatosPersona[6].Trim();
            }
            else if (arrayDatosPersona.Length == 9) // DNI CELESTE NUEVO
            {
                dni.Apellido = arrayDatosPersona[1].Trim();
                dni.Nombre = arrayDatosPersona[2].Trim();
                dni.Genero = arrayDatosPersona[3].Trim();
                dni.DNI = arrayDatosPersona[4].Trim();
                dni.FechaNacimiento = arrayDatosPersona[6].Trim();
            }
            else if (arrayDatosPersona.Length == 15) // DNI VIEJO
            {
                dni.Apellido = arrayDatosPersona[4].Trim();
                dni.Nombre = arrayDatosPersona[5].Trim();
                dni.DNI = arrayDatosPersona[1].Trim();
                dni.Genero = arrayDatosPersona[8].Trim();
                dni.FechaNacimiento = arrayDatosPersona[7].Trim();
            }
            else if (arrayDatosPersona.Length == 17) //DNI NUEVO TARJETA PLASTICA
            {
                dni.Genero = arrayDatosPersona[8].Trim();
                dni.Apellido = arrayDatosPersona[4].Trim();
                dni.Nombre = arrayDatosPersona[5].Trim();
                dni.DNI = arrayDatosPersona[1].Trim();
                dni.FechaNacimiento = arrayDatosPersona[7].Trim();
            }
            else
            {
                // Counts of 10 to 14, 16, or more than 17 end up here.
                dni.Error = true;
                dni.ErrorMessage = "El DNI leído es inválido";
            }


            return dni;
        }
    }
}
