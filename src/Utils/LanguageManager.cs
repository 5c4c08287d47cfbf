/*
 * Looks up interface text by key in the current language, one setting shared by the whole process.
 * SetLanguage picks an index into Languages, and Get reads that index from the key's array. A
 * second Get overload fills {0}-style placeholders through string.Format.
 */
using System;
using System.Collections.Generic;

namespace CopySync.Utils
{
    public static class LanguageManager
    {
        /// <summary>
        /// A code's position here is the index used in every Texts array. _current holds that
        /// index.
        /// </summary>
        private static readonly string[] Languages = { "en", "tr" };
        /// <summary>
        /// Starts at 0, English, until SetLanguage runs. It is shared by all callers without a
        /// lock, and a change shows on the next Get.
        /// </summary>
        private static int _current;

        // Each key holds its text in the order of Languages
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            ["SettingsTitle"] = new[] { "CopySync Settings", "CopySync Ayarları" },
            ["NextGen"] = new[] { "Your clipboard history on every device", "Pano geçmişiniz her cihazda" },
            ["SyncTab"] = new[] { "Sync", "Senkronizasyon" },
            ["SyncMethod"] = new[] { "Sync method", "Senkronizasyon yöntemi" },
            ["WebDAVUrl"] = new[] { "WebDAV URL (full path of the sync file)", "WebDAV adresi (senkronizasyon dosyasının tam yolu)" },
            ["Username"] = new[] { "Username", "Kullanıcı adı" },
            ["Password"] = new[] { "Password", "Şifre" },
            ["CloudKey"] = new[] { "Cloud key", "Bulut anahtarı" },
            ["GetCloudKey"] = new[] { "Get Cloud Key", "Bulut Anahtarı Al" },
            ["SynoAddress"] = new[] { "Synology address or QuickConnect ID", "Synology adresi veya QuickConnect kimliği" },
            ["DeviceInfo"] = new[] { "Device", "Cihaz" },
            ["DeviceName"] = new[] { "Device name", "Cihaz adı" },
            ["SyncInterval"] = new[] { "Sync interval (seconds)", "Senkronizasyon aralığı (saniye)" },
            ["AutoSync"] = new[] { "Sync automatically", "Otomatik senkronize et" },
            ["AdvancedTab"] = new[] { "Advanced", "Gelişmiş" },
            ["MinLength"] = new[] { "Minimum text length", "En kısa metin uzunluğu" },
            ["HistoryLimit"] = new[] { "History limit", "Geçmiş sınırı" },
            ["Language"] = new[] { "Language", "Dil" },
            ["OptimizeLabel"] = new[] { "A lower history limit keeps CopySync light on memory and sync traffic.", "Daha düşük bir geçmiş sınırı bellek ve senkronizasyon trafiğini azaltır." },
            ["AboutTab"] = new[] { "About", "Hakkında" },
            ["Features"] = new[] { "Clipboard history with pinning, synced through WebDAV, the cloud or a Synology NAS.", "Sabitlenebilir pano geçmişi; WebDAV, bulut veya Synology NAS ile senkronize." },
            ["BuyMeCoffee"] = new[] { "Buy Me a Coffee", "Bana Bir Kahve Ismarla" },
            ["TestConnection"] = new[] { "Test Connection", "Bağlantıyı Test Et" },
            ["SaveClose"] = new[] { "Save & Close", "Kaydet ve Kapat" },
            ["WebDAV"] = new[] { "WebDAV", "WebDAV" },
            ["Cloud"] = new[] { "Cloud", "Bulut" },
            ["Synology"] = new[] { "Synology NAS", "Synology NAS" },
            ["SettingsSaved"] = new[] { "Settings saved.", "Ayarlar kaydedildi." },
            ["SettingsFailed"] = new[] { "Settings could not be saved.", "Ayarlar kaydedilemedi." },
            ["Success"] = new[] { "Success", "Başarılı" },
            ["Error"] = new[] { "Error", "Hata" },
            ["ConnSuccess"] = new[] { "Connected to {0}.", "{0} bağlantısı başarılı." },
            ["ConnFailed"] = new[] { "Connection failed: {0}", "Bağlantı başarısız: {0}" },
            ["HistoryTitle"] = new[] { "Clipboard History", "Pano Geçmişi" },
            ["HistoryEmpty"] = new[] { "Nothing copied yet.", "Henüz bir şey kopyalanmadı." },
            ["PinTooltip"] = new[] { "Pin / Unpin", "Sabitle / Kaldır" },
        };

        // An unknown language falls back to English
        public static void SetLanguage(string language)
        {
            // IndexOf gives -1 for a code not in Languages, and Math.Max turns that into 0. So
            // "tr" gives 1, while "de" gives 0, English.
            _current = Math.Max(0, Array.IndexOf(Languages, language));
        }

        public static string Get(string key)
        {
            // A missing key comes back as the key itself, so the interface shows the key name
            // instead of failing. Every array needs one text per language code, or indexing throws
            // for that key.
            return Texts.TryGetValue(key, out var texts) ? texts[_current] : key;
        }

        public static string Get(string key, params object[] args)
        {
            // The text is looked up first, then formatted: ConnFailed with "timeout" gives
            // "Connection failed: timeout". A missing key is used as the format string. A text
            // with more placeholders than arguments makes string.Format throw FormatException.
            return string.Format(Get(key), args);
        }
    }
}
