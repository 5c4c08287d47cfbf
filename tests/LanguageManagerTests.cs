/*
 * Checks, through the shared static LanguageManager, a Turkish text and placeholder formatting. It
 * also checks the fallback for an unknown key and the fallback to English for an unknown language
 * code.
 */
using CopySync.Utils;
using Xunit;

namespace CopySync.Tests
{
    public class LanguageManagerTests
    {
        [Fact]
        public void TurkishTextsFormatArgumentsAndFallbacks()
        {
            LanguageManager.SetLanguage("tr");
            Assert.Equal("Kaydet ve Kapat", LanguageManager.Get("SaveClose"));
            Assert.Equal("Bağlantı başarısız: timeout", LanguageManager.Get("ConnFailed", "timeout"));
            Assert.Equal("NoSuchKey", LanguageManager.Get("NoSuchKey"));

            LanguageManager.SetLanguage("de");
            Assert.Equal("Save & Close", LanguageManager.Get("SaveClose"));
        }
    }
}
