/*
 * Tests drive localization through the static manager and the text loaders. The project's language
 * list decides which language is detected, which clips and texts load, and which switches are
 * refused. Assets come from the Resources folder beside the test program, so the asserted lengths
 * and texts come from those files. A switch is checked across a restart by loading the library
 * afresh and reading it through reflection. Remote texts are checked against a small local HTTP
 * server and the cache file it leaves.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using OBTAVEL.Localization;
using OBTAVEL.Resource;
using UnityEngine;
using Xunit;

namespace OBTAVEL.Tests
{
    public class LocalizationTests : EngineTest
    {
        /// <summary>
        /// Each test starts with English and Russian as the project's languages, and a test can
        /// replace the list.
        /// </summary>
        public LocalizationTests()
        {
            OBTAVELSettings.settings.languages = new[] { Languages.Language.English, Languages.Language.Russian };
        }

        [Fact]
        public void FirstUseLoadsTheDetectedLanguageClipsFirstAndItsTexts()
        {
            // English clips: 1 s for HELLO and 0.5 s for Beep; an unknown name gives null.
            Assert.Equal(1f, LocalizationManager.GetSound("HELLO").length);
            Assert.Equal(0.5f, LocalizationManager.GetSound("Beep").length);
            Assert.Null(LocalizationManager.GetSound("nothing"));
            Assert.Equal(Languages.Language.English, LocalizationManager.GetLanguage());
            Assert.Equal("Hello", LocalizationManager.GetText("greeting"));

            // A missing key with no default yields "####" and a log line, while one with a default
            // returns the default and logs nothing.
            Assert.Equal("####", LocalizationManager.GetText("missing"));
            Assert.Contains("'missing'  does not exist", log.ToString());
            Assert.Equal("fallback", LocalizationManager.GetText("missing2", "fallback"));
            Assert.DoesNotContain("missing2", log.ToString());
        }

        [Fact]
        public void SwitchLoadsClipsAndTextsSavesItAndHoldsAfterRestart()
        {
            var raised = Languages.Language.None;
            Action<Languages.Language> listener = lang => raised = lang;
            // The event is static, so the listener is removed right after the switch to keep it
            // from outliving this test.
            LocalizationStorage.OnLanguageLoaded += listener;
            LocalizationManager.SetLanguage(Languages.Language.Russian);
            LocalizationStorage.OnLanguageLoaded -= listener;

            Assert.Equal(Languages.Language.Russian, raised);
            // Clips reload along with texts, and the Russian hello lasts 1.5 s.
            Assert.Equal(1.5f, LocalizationManager.GetSound("hello").length);
            Assert.Equal("Привет", LocalizationManager.GetText("greeting"));

            // German is not a project language, so the call only logs and Russian stays.
            LocalizationManager.SetLanguage(Languages.Language.German);
            Assert.Contains("not available for project German", log.ToString());
            Assert.Equal(Languages.Language.Russian, LocalizationManager.GetLanguage());

            Frames(1);
            var next = NextRun();
            // Types in the fresh load differ from the ones this test compiles against, so
            // settings, enum values and calls go through reflection and names.
            var settings = next.GetType("OBTAVEL.OBTAVELSettings").GetField("settings").GetValue(null);
            var language = next.GetType("OBTAVEL.Localization.Languages+Language");
            var languages = Array.CreateInstance(language, 2);
            languages.SetValue(Enum.Parse(language, "English"), 0);
            languages.SetValue(Enum.Parse(language, "Russian"), 1);
            // The fresh load starts with default settings, so the same two languages are set there
            // before the manager is first used.
            settings.GetType().GetField("languages").SetValue(settings, languages);
            var manager = next.GetType("OBTAVEL.LocalizationManager");
            Assert.Equal("Russian", manager.GetMethod("GetLanguage").Invoke(null, null).ToString());
            Assert.Equal("Привет", manager.GetMethod("GetText").Invoke(null, new object[] { "greeting", "" }));
        }

        [Fact]
        public void DeviceLanguageTheProjectLacksFallsBackToItsFirstLanguage()
        {
            Application.systemLanguage = SystemLanguage.French;
            OBTAVELSettings.settings.languages = new[] { Languages.Language.Russian, Languages.Language.English };

            // French is not in the project, so detection falls back to the first listed language.
            Assert.Equal(Languages.Language.Russian, Languages.DetectLanguage(false));
            // The base constructor does not reset the static system language, so English is put
            // back for later tests.
            Application.systemLanguage = SystemLanguage.English;
        }

        [Fact]
        public void JsonTextsLoadFromResources()
        {
            OBTAVELSettings.settings.localization_texts = new PathInfo("LocalizationJson/", TextFormat.JsonSingleRoot);

            Assert.Equal("Hello from JSON", LocalizationManager.GetText("greeting"));
        }

        [Fact]
        public void CsvTextsReadByKeysAndLanguageColumn()
        {
            LocalizationText text;
            // The sample has a quoted key and value containing commas, a row with an empty key,
            // and a row of space-padded numbers.
            var csv = "Keys,English,Russian\n\"a,b\",\"One, two\",Раз\n,skipped,\nnumber, 3 ,2.5";

            Assert.True(LocalizationText.TryParse(csv, TextFormat.Obsolete, out text, "English"));
            // Quotes keep commas inside a cell, " 3 " is trimmed to "3", and the empty-key row is
            // dropped, leaving two entries.
            Assert.Equal("One, two", text["a,b"]);
            Assert.Equal("3", text["number"]);
            Assert.Equal(2, text.data.Length);
            // A language with no column fails.
            Assert.False(LocalizationText.TryParse(csv, TextFormat.Obsolete, out text, "German"));

            var rows = CSVReader.Read(csv);
            // The reader also drops the empty-key row, so rows[1] is the number row, and its cells
            // become typed: int 3 and float 2.5.
            Assert.Equal(3, rows[1]["English"]);
            Assert.Equal(2.5f, rows[1]["Russian"]);

            // Under a comma-decimal culture 2.5 still parses, and the text parser keeps the cell
            // as written.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(2.5f, CSVReader.Read(csv)[1]["Russian"]);
            Assert.True(LocalizationText.TryParse(csv, TextFormat.Obsolete, out text, "Russian"));
            Assert.Equal("2.5", text["number"]);
        }

        [Fact]
        public void AutomaticAndObsoleteFormatsAreRefused()
        {
            bool called = false;
            var path = new PathInfo("Localization/", TextFormat.XmlSingleRoot);
            new LoadableLangText(path, TextFormat.Obsolete, (r, ok, lang) => called = true, Languages.Language.English).Load();

            // With the Obsolete format the callback never runs, and the refusal is logged.
            Assert.False(called);
            Assert.Contains("are not supported text format Obsolete", log.ToString());
        }

        [Fact]
        public void TextsFromUrlAreCachedAFrameLaterAndReadFromCacheWhenTheServerIsGone()
        {
            int port;
            // Port 0 lets the system choose a free port, which is released and then given to
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            server.BeginGetContext(Serve, server);

            var path = new PathInfo("http://127.0.0.1:" + port + "/texts/", TextFormat.XmlSingleRoot);
            var cache = LoadableLangText.GetCachePath(path.BuildResource(Languages.Language.English, true, false));
            // A cache left by an earlier run would be read on the first load, so it is deleted.
            File.Delete(cache);
            int calls = 0;
            LocalizationText result = null;
            LoadableLangText.LoadResult onDone = (r, ok, lang) => { calls++; result = ok ? r : null; };
            OBTAVELSettings.settings.localization_texts = path;
            // The manager's own load has not finished yet, so the default comes back.
            Assert.Equal("wait", LocalizationManager.GetText("greeting", "wait"));

            new LoadableLangText(path, TextFormat.XmlSingleRoot, onDone, Languages.Language.English).Load();
            // One frame delivers the download: the callback runs once, and the manager sees Served
            // too. The cache file is written only on the next frame.
            Frames(1);
            Assert.Equal(1, calls);
            Assert.Equal("Served", result["greeting"]);
            Assert.Equal("Served", LocalizationManager.GetText("greeting"));
            Assert.False(File.Exists(cache));
            Frames(1);
            Assert.True(File.Exists(cache));

            server.Close();
            // With the server closed, the callback runs inside Load and still yields Served, which
            // can only come from the cache.
            new LoadableLangText(path, TextFormat.XmlSingleRoot, onDone, Languages.Language.English).Load();
            Assert.Equal(2, calls);
            Frames(2);
            Assert.Equal("Served", result["greeting"]);

            // A cache that is not valid XML fails the load, and the file is deleted.
            File.WriteAllText(cache, "<broken");
            new LoadableLangText(path, TextFormat.XmlSingleRoot, onDone, Languages.Language.English).Load();
            Frames(1);
            Assert.Equal(3, calls);
            Assert.Null(result);
            Assert.False(File.Exists(cache));
        }

        static void Serve(IAsyncResult ar)
        {
            var server = (HttpListener)ar.AsyncState;
            // Closing the listener completes the pending wait, so the callback returns instead of
            // ending a context on a closed listener.
            if (!server.IsListening)
                return;
            var context = server.EndGetContext(ar);
            // The next wait is started before answering, so a later request is not missed.
            server.BeginGetContext(Serve, server);
            // Only the English texts path answers; any other path gets 404 with an empty body.
            var body = context.Request.Url.AbsolutePath == "/texts/English.xml"
                ? "<LocalizationText><data><String key=\"greeting\" text=\"Served\" /></data></LocalizationText>"
                : "";
            context.Response.StatusCode = body.Length > 0 ? 200 : 404;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
