/*
 * Finds the newest build of ZalvaNex.CP.App.Main.dll under the app project's bin folder and reads
 * its g.resources. It then checks for the message-box icons, and for four cell-template keys
 * inside the compiled app.baml.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace ZalvaNex.Tests.App
{
    public class StartResourcesTests
    {
        /// <summary>
        /// RGBMessageBox loads its icon by a URI relative to the application, and DataZHFXPage's
        /// parsed cell templates name application resources: both must be in the start assembly.
        /// </summary>
        [Fact]
        public void StartAssemblyHoldsMessageBoxIconsAndTrendCellTemplates()
        {
            string folder = Path.Combine(Path.GetDirectoryName(TestAppLinker.ConfigFolder), "bin");
            string path = Directory.GetFiles(folder, "ZalvaNex.CP.App.Main.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            Assembly main = Assembly.LoadFile(path);
            var entries = new ResourceReader(main.GetManifestResourceStream("ZalvaNex.CP.App.Main.g.resources"))
                .Cast<DictionaryEntry>().ToDictionary(x => (string)x.Key, x => x.Value);

            // Keys in g.resources are stored in lower case, so the icon names are lowered before
            // lookup.
            foreach (string icon in new[] { "Normal", "Ok", "Warn", "Error", "Question" })
                Assert.Contains("themes/images/" + icon.ToLowerInvariant() + ".png", entries.Keys);

            var baml = new MemoryStream();
            ((Stream)entries["src/app.baml"]).CopyTo(baml);
            string text = Encoding.UTF8.GetString(baml.ToArray());
            // BAML stores each string behind a length prefix, which is one byte equal to the
            // length for these short keys, so the key is sought with that char in front.
            foreach (string key in new[] { "FXCellData_Template", "FXCellData_Template2", "FXCellData_Template_Ball1", "FXCellData_Template_Ball2" })
                Assert.Contains((char)key.Length + key, text, StringComparison.Ordinal);
        }
    }
}
