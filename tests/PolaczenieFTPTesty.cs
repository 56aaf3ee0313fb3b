/*
 * Tests PolaczenieFTP against a pyftpdlib server that the constructor starts for each test and
 * Dispose stops. The server has user eksport, password tajne and write rights over a temporary
 * folder holding the subfolder katalog. One test uploads a file and compares its bytes on the
 * server side. The other checks that a wrong password or a missing folder makes SprawdzPolaczenie
 * return false.
 */
using System;
using System.IO;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Testy
{
    public class PolaczenieFTPTesty : IDisposable
    {
        private readonly string folderSerwera = Directory.CreateTempSubdirectory("ftp_serwer").FullName;
        private readonly SerwerPythona serwer;

        public PolaczenieFTPTesty()
        {
            Directory.CreateDirectory(Path.Combine(folderSerwera, "katalog"));
            serwer = new SerwerPythona(port => $"-m pyftpdlib -i 127.0.0.1 -p {port} -u eksport -P tajne -d {folderSerwera} -w");
        }

        public void Dispose()
        {
            serwer.Dispose();
            Directory.Delete(folderSerwera, true);
        }

        [Fact]
        public void WyslijPlik_PrzesylaTeSameBajtyDoFolderuZUstawieniaSerwera()
        {
            // The host string carries both the port and the folder, so the file must end up in
            // katalog under the server root.
            var ftp = new PolaczenieFTP($"127.0.0.1:{serwer.Port}/katalog", "eksport", "tajne", false);
            Directory.CreateDirectory(ftp.PobierzKatalogTemp());
            // The path is built by plain concatenation, so this expects PobierzKatalogTemp to end
            // with a separator.
            string plikLokalny = ftp.PobierzKatalogTemp() + "stany.xlsx";
            byte[] zawartosc = { 0x50, 0x4B, 0x03, 0x04, 0x00, 0xFF, 0x0D, 0x0A, 0x1A };
            File.WriteAllBytes(plikLokalny, zawartosc);

            Assert.True(ftp.SprawdzPolaczenie());
            ftp.WyslijPlik(plikLokalny, "20240131235959_stany.xlsx");
            // WyczyscTemp must remove the temp folder itself, which the last assertion checks.
            ftp.WyczyscTemp();

            Assert.Equal(zawartosc, File.ReadAllBytes(Path.Combine(folderSerwera, "katalog", "20240131235959_stany.xlsx")));
            Assert.False(Directory.Exists(ftp.PobierzKatalogTemp()));
        }

        [Fact]
        public void SprawdzPolaczenie_FalszGdySerwerOdrzucaHasloLubFolder()
        {
            // Each connection differs from the working one in a single value, so each false result
            // points to one cause.
            Assert.False(new PolaczenieFTP($"127.0.0.1:{serwer.Port}/katalog", "eksport", "zle", false).SprawdzPolaczenie());
            Assert.False(new PolaczenieFTP($"127.0.0.1:{serwer.Port}/brak", "eksport", "tajne", false).SprawdzPolaczenie());
        }
    }
}
