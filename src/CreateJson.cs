/*
 * Builds JSON settings files from the default templates embedded in Resources, edits a few keys
 * and writes the result to disk as indented JSON. It can also load an existing JSON file and read
 * values back from it. Every method shares the static appsettings token. The create methods and
 * Read each replace it, and GetHttpsPort and WpDsToDictionary read whatever was loaded last, so
 * one of those must run first. The create methods return false on any exception and keep its
 * message in JsonError, while Read lets exceptions propagate.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using xEngine.Framework;
using MigrateToxLab20.Properties;

namespace MigrateToxLab20
{
    public class DbBackupResp
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class CreateJson
    {
        #region Create Production Json
        //
        //  The Object
        //
        public static string JsonError;
        /// <summary>
        /// Holds the most recently loaded settings tree; each create call and Read overwrite it, so
        /// later getters see only the last file.
        /// </summary>
        public static JToken appsettings;
        /// <summary>
        /// Starts from the appsettingsdefault template on every call, so values written earlier to
        /// OutputPath_ are never merged in. The port is always written; the certificate path,
        /// password and API server are written only when supplied, and the template keeps its
        /// defaults otherwise.
        /// </summary>
        public static bool CreateProductionJson(string OutputPath_, string HttpsPort_, string ApiServer_, string Certificate_, string EncryptedPassword = "", bool fWritePassword = false)
        {
            try
            {
                // Cleared first so a message left by an earlier failed call is not mistaken for
                // this call's error.
                JsonError=string.Empty;

                using (var stringReader = new StringReader(Resources.appsettingsdefault))
                using (var jsonReader = new JsonTextReader(stringReader))
                {
                    // read this json object from the resources file
                    appsettings = new JsonSerializer().Deserialize<JToken>(jsonReader);

                    //---------------- Apply Updates

                    // apply your new https port...
                    appsettings["Kestrel"]["EndPoints"]["Https"]["Url"] = "https://+:" + HttpsPort_;

                    // Set the Cert Path Regardless
                    if (!string.IsNullOrWhiteSpace(Certificate_))
                    {
                        // Prefixes the file name with the data folder, e.g. "site.pfx" becomes
                        // "../data/site.pfx"; a blank name keeps the template's path.
                        appsettings["Kestrel"]["EndPoints"]["Https"]["Certificate"]["Path"] = "../data/" + Certificate_;
                    }

                    // PAssword may be nothin meaning not password
                    if (fWritePassword)
                    {
                        // With fWritePassword true, a null password is stored as an empty string,
                        // so the template's password is replaced even when none is given.
                        appsettings["Kestrel"]["EndPoints"]["Https"]["Certificate"]["Password"] = EncryptedPassword ?? "";
                    }

                    // apply an api server set...
                    if (!string.IsNullOrWhiteSpace(ApiServer_))
                    {
                        // The same server is applied to all three ApiDb sections; they cannot be
                        // set separately here.
                        appsettings["ApiDb"]["portal"]["server"] = ApiServer_;
                        appsettings["ApiDb"]["xlab"]["server"] = ApiServer_;
                        appsettings["ApiDb"]["client_prefix"]["server"] = ApiServer_;
                    }

                    // save it...
                    System.IO.File.WriteAllText(OutputPath_, JsonConvert.SerializeObject(appsettings, Formatting.Indented));
                }
            }
            catch (Exception ex)
            {
                // A missing template key, a bad path or a write failure all end here, and the file
                // may then be unwritten.
                JsonError = ex.Message;
                return false;
            }

            return true;
        }

        public static bool CreateWpDsSettings(string OutputPath_, string port)
        {
            try
            {
                JsonError=string.Empty;

                using (var stringReader = new StringReader(Resources.wpdssettingdefault))
                using (var jsonReader = new JsonTextReader(stringReader))
                {
                    appsettings = new JsonSerializer().Deserialize<JToken>(jsonReader);
                    // The port is stored as a JSON string, not a number.
                    appsettings["WPDS"]["port_number"] = port;
                    System.IO.File.WriteAllText(OutputPath_, JsonConvert.SerializeObject(appsettings, Formatting.Indented));
                }
            }
            catch(Exception ex)
            {
                JsonError=ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Has no try/catch, so a missing or malformed file throws to the caller and leaves
        /// appsettings unchanged.
        /// </summary>
        public static void Read(string path)
        {
            using (var stringReader = new StringReader(System.IO.File.ReadAllText(path)))
            using (var jsonReader = new JsonTextReader(stringReader))
            {
                appsettings = new JsonSerializer().Deserialize<JToken>(jsonReader);
                return;
            }
        }

        #region Json File Handling Methods
        public static string GetHttpsPort()
        {
            var HttpsSetting = (string)appsettings["Kestrel"]["EndPoints"]["Https"]["Url"];
            string[] lastChars = HttpsSetting.Split(':');
            return lastChars[2];
        }

    #endregion
    #endregion

    #region WPDS-Settings Update
        public static xParamDictionary WpDsToDictionary()
        {
            xParamDictionary o = new xParamDictionary();

            // Copies five WPDS keys in a fixed order, each cast to a string, from whichever file
            // was last loaded.
            o.Add("port_number", (string)appsettings["WPDS"]["port_number"]);
            o.Add("connection_limit", (string)appsettings["WPDS"]["connection_limit"]);
            o.Add("report_period", (string)appsettings["WPDS"]["report_period"]);
            o.Add("use_tls", (string)appsettings["WPDS"]["use_tls"]);
            o.Add("log_level", (string)appsettings["WPDS"]["log_level"]);

            return o;
        }
    #endregion
    }
}
