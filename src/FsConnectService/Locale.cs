/*
 * Looks up console and HTTP message text in one of three built-in languages. The language is
 * chosen once from the process's UI culture when the class is first used, and every later Get call
 * reads that same table.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace FsConnectService
{
    public static class Locale
    {
        private static readonly string _lang;

        private static readonly Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>
        {
            ["en"] = new Dictionary<string, string> {
                ["Title"] = "MSFS Flight Data Service (Framework 4.8)", ["Local"] = "[Local Access]", ["Network"] = "[Network Access]",
                ["Exit"] = "Press ENTER to stop and exit...", ["ErrorConn"] = "MSFS not connected",
                ["Success"] = "Event sent: ", ["Invalid"] = "Invalid event name", ["NoIp"]="No physical network IP found."
            },
            ["de"] = new Dictionary<string, string> {
                ["Title"] = "MSFS Flugdatendienst (Framework 4.8)", ["Local"] = "[Lokaler Zugriff]", ["Network"] = "[Netzwerkzugriff]",
                ["Exit"] = "Drücken Sie ENTER zum Beenden...", ["ErrorConn"] = "MSFS nicht verbunden",
                ["Success"] = "Ereignis gesendet: ", ["Invalid"] = "Ungültiger Ereignisname", ["NoIp"]="Keine physische Netzwerk-IP gefunden."
            },
            ["es"] = new Dictionary<string, string> {
                ["Title"] = "Servicio de Datos de Vuelo MSFS (Framework 4.8)", ["Local"] = "[Acceso Local]", ["Network"] = "[Acceso de Red]",
                ["Exit"] = "Presione ENTER para salir...", ["ErrorConn"] = "MSFS no conectado",
                ["Success"] = "Evento enviado: ", ["Invalid"] = "Nombre de evento no válido", ["NoIp"]="No se encontró ninguna IP de red física."
            }
        };

        /// <summary>
        /// Runs once before the first Get, and the two-letter code of CurrentUICulture picks the
        /// table. For example, de-AT becomes de and gets German, while fr-FR gives fr, which has no
        /// table, so it falls back to en.
        /// </summary>
        static Locale()
        {
            var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            _lang = Texts.ContainsKey(culture) ? culture : "en";
        }

        /// <summary>
        /// Indexes the chosen table directly, so a key missing from it throws KeyNotFoundException.
        /// All three tables carry the same eight keys.
        /// </summary>
        public static string Get(string key) => Texts[_lang][key];
    }
}
