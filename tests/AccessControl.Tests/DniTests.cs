/*
 * Checks that Dni.getDni takes the number, surname, name, sex and birth date out of two barcode
 * layouts, each with and without trailing fields. A code of neither layout is flagged as an error
 * and gets no number.
 */
using AccessControl.Helpers;
using Xunit;

namespace AccessControl.Tests
{
    public class DniTests
    {
        /// <summary>
        /// The second layout pads the number with spaces and the expected number has none, so
        /// getDni must trim it; the rows with extra trailing fields show that those fields are
        /// ignored.
        /// </summary>
        [Theory]
        [InlineData("00123456789@PEREZ@JUAN@M@20111222@A@15/03/1980@01/02/2015", "20111222", "PEREZ", "JUAN", "M", "15/03/1980")]
        [InlineData("00123456789@PEREZ@JUAN@M@20111222@A@15/03/1980@01/02/2015@239", "20111222", "PEREZ", "JUAN", "M", "15/03/1980")]
        [InlineData("@20111222    @A@1@PEREZ@JUAN@ARGENTINA@15/03/1980@M@01/02/2010@00012345@7013@01/02/2025@301@0", "20111222", "PEREZ", "JUAN", "M", "15/03/1980")]
        [InlineData("@20111222    @A@1@PEREZ@JUAN@ARGENTINA@15/03/1980@M@01/02/2010@00012345@7013@01/02/2025@301@0@ILR:2.01@UNIDAD", "20111222", "PEREZ", "JUAN", "M", "15/03/1980")]
        public void ReadsEachDniLayout(string code, string numero, string apellido, string nombre, string genero, string nacimiento)
        {
            Dni dni = Dni.getDni(code);

            Assert.False(dni.Error);
            Assert.Equal(new[] { numero, apellido, nombre, genero, nacimiento }, new[] { dni.DNI, dni.Apellido, dni.Nombre, dni.Genero, dni.FechaNacimiento });
        }

        [Fact]
        public void ACodeThatIsNoDniIsAnError()
        {
            Dni dni = Dni.getDni("ENTRADA-0042");

            Assert.True(dni.Error);
            Assert.Null(dni.DNI);
        }
    }
}
