/*
 * Builds two fixed lists of file names on request. The first has 25 entries: libraries, symbol
 * files, an icon, installer files, and five names derived from the program name passed in. The
 * second has 9 entries. Each call rebuilds the backing static field and returns that new list, so
 * a list handed out earlier is not changed by later calls.
 */
using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS
{
    public static class ListaDostosowywacza
    {
        static List<string> ListaNazw = new List<string>();
        /// <summary>
        /// For nazwaProgramu "Importer" the derived names are Importer.exe, Importer.pdb,
        /// Importer.exe.config, Importer.vshost.exe and Importer.vshost.exe.config.
        /// </summary>
        public static List<string> PobierzListe(string nazwaProgramu)
        {
            ListaNazw = new List<string>();
            ListaNazw.Add("ApiNexoDodatki.dll");
            ListaNazw.Add("ApiNexoDodatki.pdb");
            ListaNazw.Add("EPPlus.xml");
            ListaNazw.Add("EPPlus.dll");
            ListaNazw.Add("GenericParsing.dll");
            ListaNazw.Add("ikonka2.ico");
            ListaNazw.Add(nazwaProgramu + ".exe");
            ListaNazw.Add(nazwaProgramu + ".pdb");
            ListaNazw.Add(nazwaProgramu + ".exe.config");
            ListaNazw.Add(nazwaProgramu + ".vshost.exe");
            ListaNazw.Add(nazwaProgramu + ".vshost.exe.config");
            ListaNazw.Add("System.Data.SqlServerCe.dll");
            ListaNazw.Add("unins000.dat");
            ListaNazw.Add("unins000.exe");
            ListaNazw.Add("ERPnexo.dll");
            ListaNazw.Add("ERPnexo.pdb");
            ListaNazw.Add("CzytaczMS_Allegro.dll");
            ListaNazw.Add("CzytaczMS_Allegro.pdb");
            ListaNazw.Add("UstawieniaImportu.dll");
            ListaNazw.Add("UstawieniaImportu.pdb");
            ListaNazw.Add("PreEncjeERP.dll");
            ListaNazw.Add("PreEncjeERP.pdb");
            ListaNazw.Add("Microsoft.Data.SqlClient.dll");
            ListaNazw.Add("Microsoft.Data.SqlClient.SNI.dll");
            ListaNazw.Add("Microsoft.SqlServer.Server.dll");

            return ListaNazw;
        }

        static List<string> ListaNazwPomijanych = new List<string>();
        /// <summary>
        /// Three of these names (the SqlClient and SqlServer.Server libraries) also appear in the
        /// list from PobierzListe.
        /// </summary>
        public static List<string> PobierzListePomijajBlad()
        {
            ListaNazwPomijanych = new List<string>();
            ListaNazwPomijanych.Add("d3dcompiler_47.dll");
            ListaNazwPomijanych.Add("d3dcompiler_43.dll");
            ListaNazwPomijanych.Add("Microsoft.Data.SqlClient.dll");
            ListaNazwPomijanych.Add("Microsoft.Data.SqlClient.SNI.dll");
            ListaNazwPomijanych.Add("Microsoft.SqlServer.Server.dll");
            ListaNazwPomijanych.Add("WebView2Loader.dll");
            ListaNazwPomijanych.Add("Microsoft.Web.WebView2.Core.dll");
            ListaNazwPomijanych.Add("Microsoft.Web.WebView2.Wpf.dll");
            ListaNazwPomijanych.Add("System.Security.Cryptography.ProtectedData.dll");
            return ListaNazwPomijanych;
        }
    }
}
