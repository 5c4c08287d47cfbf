/*
 * Holds the app settings, loads and saves them as JSON under the user's application-data folder,
 * and keeps the sync password encrypted with Windows DPAPI. The property names are used as-is for
 * the JSON keys, and any key missing from the file keeps its initializer default. The password
 * property holds the stored form, so callers write it through SetPassword and read it through
 * GetPassword.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CopySync.Models
{
    public class Config
    {
        public string webdav_url { get; set; } = "";
        public string username { get; set; } = "";
        public string password { get; set; } = ""; // Şifreli olarak saklanacak
        public int min_length { get; set; } = 3;
        public string ignore_regex { get; set; } = "";
        public bool use_cloud { get; set; } = false;
        public bool use_local_sync { get; set; } = false;
        public bool auto_sync { get; set; } = true;
        public int sync_interval { get; set; } = 30;
        public int history_limit { get; set; } = 500;
        public string language { get; set; } = "en";
        public string cloud_api_url { get; set; } = "https://api.cloudclip.example";
        public string cloud_key { get; set; } = "";
        public string device_name { get; set; } = Environment.MachineName;
        public string sync_mode { get; set; } = "webdav"; // webdav, cloud, synology
        public string synology_host { get; set; } = "";

        /// <summary>
        /// Encrypts with DPAPI bound to the current Windows user and stores the result as Base64; a
        /// null or empty input clears the stored value.
        /// </summary>
        public void SetPassword(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) {
                password = "";
                return;
            }
            try {
                byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
                password = Convert.ToBase64String(data);
            } catch {
                password = plainText; // Fallback 
            }
        }

        /// <summary>
        /// Reverses SetPassword by Base64-decoding and then DPAPI-unprotecting; if either step
        /// throws, for example on a value that isn't Base64, the stored string itself is returned.
        /// </summary>
        public string GetPassword()
        {
            if (string.IsNullOrEmpty(password)) return "";
            try {
                byte[] encryptedData = Convert.FromBase64String(password);
                byte[] data = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            } catch {
                return password; // Fallback
            }
        }

        /// <summary>
        /// Resolves to CopySync\config.json under the roaming application-data folder, and both
        /// Load and Save use it.
        /// </summary>
        private static string ConfigPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "CopySync", "config.json");

        /// <summary>
        /// Returns defaults when the file is absent or unreadable, holds invalid JSON, or
        /// deserializes to null, so callers always get an instance.
        /// </summary>
        public static Config Load()
        {
            if (!File.Exists(ConfigPath)) return new Config();

            try
            {
                var json = File.ReadAllText(ConfigPath);
                return JsonSerializer.Deserialize<Config>(json) ?? new Config();
            }
            catch { return new Config(); }
        }

        /// <summary>
        /// Creates the folder on the first save and writes indented JSON; any I/O or serialization
        /// failure returns false instead of throwing.
        /// </summary>
        public bool Save()
        {
            try
            {
                var dir = Path.GetDirectoryName(ConfigPath);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir!);

                var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(ConfigPath, json);
                return true;
            }
            catch { return false; }
        }

    }
}
