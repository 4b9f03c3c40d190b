/*
 * Integration tests for datenbank against a live server, reached over MySqlConnector. Each test
 * gets its own random schema name and temp config folder, and Dispose drops and deletes both
 * afterwards. The helper abfrage reads the server directly to check what datenbank wrote. The
 * helper eingerichtet repeats the setup order of schema, connect and three tables. The tests cover
 * setup, storing products, results and images, filling list views, and the logging and reconnect
 * behaviour after failures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Pruefsystem_allg;
using Xunit;

namespace DLL_Pruefsystem_allg.Tests
{
    // Gegen den echten MariaDB-Server, den .ci/dienste startet; jeder Test bekommt ein eigenes Schema
    public class DatenbankTests : IDisposable
    {
        private const String server = "localhost";
        private const String user = "pruefer";
        private const String passwd = "geheim";

        /// <summary>
        /// A prefix plus 12 GUID hex digits keeps schemas of repeated runs apart. Direct queries
        /// use the lower-case form of the name.
        /// </summary>
        private readonly String db_name = "Pruef_Test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        /// <summary>
        /// The trailing slash is needed because file paths below are built by plain concatenation,
        /// as in config_dir plus the file name.
        /// </summary>
        private readonly String config_dir = Path.Combine(Path.GetTempPath(), "pruef_config_" + Guid.NewGuid().ToString("N")) + "/";
        private readonly allgemein alg = new allgemein();

        public DatenbankTests()
        {
            Directory.CreateDirectory(config_dir);
        }

        /// <summary>
        /// xUnit calls this after every test. DROP ... IF EXISTS also covers tests that never
        /// created the schema.
        /// </summary>
        public void Dispose()
        {
            abfrage("DROP DATABASE IF EXISTS `" + db_name.ToLower() + "`");
            Directory.Delete(config_dir, true);
        }

        private object abfrage(String sql, params object[] werte)
        {
            using (var conn = new MySqlConnection(string.Format("server={0};uid={1};pwd={2};", server, user, passwd)))
            {
                conn.Open();
                var cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < werte.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, werte[i]);
                return cmd.ExecuteScalar();
            }
        }

        private static List<pruefbericht.statischer_teil> spalten()
        {
            var lst = new List<pruefbericht.statischer_teil>();
            foreach (var s in new[] { "Serial;VARCHAR(30)", "Modulbezeichnung;VARCHAR(30)", "Pruefer;VARCHAR(20)", "Firmware;VARCHAR(10)",
                                      "Gesamt;VARCHAR(10)", "Bemerkung;TEXT", "Anzahl;INT", "Date_Time;TIMESTAMP" })
                lst.Add(new pruefbericht.statischer_teil { name = s.Split(';')[0], art = s.Split(';')[1] });
            return lst;
        }

        /// <summary>
        /// Values follow the column order of spalten(). Gesamt is the text "True" or "False", which
        /// get_data uses to colour rows.
        /// </summary>
        private static List<String> produkt(String serial, String modul, String gesamt, String datum = "2026-12-13 10:00:00")
        {
            return new List<String> { serial, modul, "Tester", "1.0", gesamt, "", "1", datum };
        }

        private datenbank eingerichtet()
        {
            var db = new datenbank(alg, server, user, passwd, db_name, config_dir);
            db.create_schemata();
            db.connect_to_DB();
            db.create_produkttable(spalten());
            db.create_ergebnis_table();
            db.create_erg_bilder_table();
            return db;
        }

        /// <summary>
        /// Log lines read "timestamp - text", so entries are matched by their suffix.
        /// </summary>
        private bool im_log(String text)
        {
            return alg.get_debug_box().Items.Cast<String>().Any(z => z.EndsWith(" - " + text));
        }

        [Fact]
        public void Einrichten_legt_Schema_und_Tabellen_an()
        {
            var db = new datenbank(alg, server, user, passwd, db_name, config_dir);
            db.create_schemata();
            Assert.True(db.connect_to_DB());
            Assert.True(db.create_produkttable(spalten()));
            Assert.True(db.create_ergebnis_table());
            Assert.True(db.create_erg_bilder_table());

            // Three tables are expected: produkt, ergebnis and ergebnis_img.
            Assert.Equal(3L, abfrage("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @p0", db_name.ToLower()));
            // The CREATE statements are also written as .sql files to the config folder. The
            // statements for ergebnis and ergebnis_img share one file.
            Assert.Contains("CREATE TABLE IF NOT EXISTS produkt (Serial VARCHAR(30),", File.ReadAllText(config_dir + "tet_create_Tabel_Produkt_cmd.sql"));
            String erg_sql = File.ReadAllText(config_dir + "tet_create_Tabel_ergbnis_cmd.sql");
            Assert.Contains("CREATE TABLE IF NOT EXISTS ergebnis (", erg_sql);
            Assert.Contains("CREATE TABLE IF NOT EXISTS ergebnis_img (", erg_sql);
            Assert.True(im_log("DATENBANK: create_produkttable() OK"));

            Assert.True(db.disconnect_to_DB());
            Assert.True(im_log("DATENBANK: disconnect_to_DB()"));
        }

        [Fact]
        public void Produkt_Ergebnisse_und_Bild_werden_gespeichert()
        {
            var db = eingerichtet();
            Assert.True(db.add_product(produkt("SN-1", "Modul-A", "True")));
            Assert.True(db.add_ergebnis(true, "Spannung", "4,5 V", "5,5 V", "5 V"));
            Assert.True(db.add_ergebnis(false, "Strom", "1 mA", "2 mA", "3 mA"));
            Assert.True(db.add_ergebnis_image("Foto", new Bitmap(20, 10)));

            // Testid links a product to its results. Results added after add_product on the same
            // object are filed under that product.
            String testid = (String)abfrage("SELECT Testid FROM " + db_name.ToLower() + ".produkt WHERE Serial = @p0", "SN-1");
            List<String[]> erg = db.get_data_erg(testid);
            Assert.Equal(2, erg.Count);
            // After the first column is skipped, a result row holds Testid, step, min, max, actual
            // value and the pass flag as "True" or "False". So index 6 is the pass flag.
            Assert.Equal(new[] { testid, "Spannung", "4,5 V", "5,5 V", "5 V", "True" }, erg[0].Skip(1));
            Assert.Equal("False", erg[1][6]);

            byte[] bild = (byte[])abfrage("SELECT Bild FROM " + db_name.ToLower() + ".ergebnis_img WHERE Testid = @p0", testid);
            // Images are stored as JPEG bytes, which begin with FF D8, and the pixel size is
            // preserved.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bild.Take(2));
            Assert.Equal(new Size(20, 10), Image.FromStream(new MemoryStream(bild)).Size);

            // ein Foto über 64 KB
            var foto = new Bitmap(400, 300);
            // The fixed seed makes the noise repeatable. Noise compresses poorly, so the JPEG
            // grows past 65535 bytes, and the column must hold more than 64 KB.
            var zufall = new Random(1);
            for (int x = 0; x < foto.Width; x++)
                for (int y = 0; y < foto.Height; y++)
                    foto.SetPixel(x, y, Color.FromArgb(zufall.Next(256), zufall.Next(256), zufall.Next(256)));
            Assert.True(db.add_ergebnis_image("Foto gross", foto));
            bild = (byte[])abfrage("SELECT Bild FROM " + db_name.ToLower() + ".ergebnis_img WHERE Beschreibung = @p0", "Foto gross");
            Assert.True(bild.Length > 65535);
            // The stored bytes are exactly what imageToByte produces for the same bitmap.
            Assert.Equal(db.imageToByte(foto), bild);
        }

        [Fact]
        public void Durchsuchen_get_data_get_data_all_find_data()
        {
            // Two objects share one schema, and each adds results to the product it inserted
            // itself.
            var db1 = eingerichtet();
            db1.add_product(produkt("SN-1", "Modul-A", "True"));
            db1.add_ergebnis(true, "Spannung", "4,5 V", "5,5 V", "5 V");
            db1.add_ergebnis(true, "Strom", "1 mA", "2 mA", "1,5 mA");
            System.Threading.Thread.Sleep(5);
            var db2 = eingerichtet();
            db2.add_product(produkt("SN-2", "Modul-B", "False", "2026-12-12 10:00:00"));
            db2.add_ergebnis(false, "Spannung", "4,5 V", "5,5 V", "6 V");

            var lv = new ListView();
            // With ASC, SN-2 comes first although it was inserted later, which matches its earlier
            // Date_Time.
            Assert.True(db1.get_data(lv, "ASC", "", ""));
            // The eight product columns are followed by Testid.
            Assert.Equal(new[] { "Serial", "Modulbezeichnung", "Pruefer", "Firmware", "Gesamt", "Bemerkung", "Anzahl", "Date_Time", "Testid" },
                         lv.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            Assert.Equal(new[] { "SN-2", "SN-1" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
            // A Gesamt of "False" colours the row red, and "True" colours it yellow-green.
            Assert.Equal(Color.Red, lv.Items[0].BackColor);
            Assert.Equal(Color.YellowGreen, lv.Items[1].BackColor);

            lv = new ListView();
            Assert.True(db1.get_data(lv, "DESC", "", ""));
            Assert.Equal(new[] { "SN-1", "SN-2" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));

            lv = new ListView();
            // The third argument filters on Modulbezeichnung.
            Assert.True(db1.get_data(lv, "DESC", "Modul-B", ""));
            Assert.Equal("SN-2", lv.Items.Cast<ListViewItem>().Single().Text);

            lv = new ListView();
            // The fourth argument is raw WHERE text placed into the query.
            Assert.True(db1.get_data(lv, "ASC", "", " WHERE Serial = 'SN-1' "));
            Assert.Equal("SN-1", lv.Items.Cast<ListViewItem>().Single().Text);

            lv = new ListView();
            Assert.True(db1.get_data_all(lv, "ASC", "", ""));
            // get_data_all yields one row per result with 16 columns. SN-1 therefore appears twice
            // and SN-2 once, and sub-item 14 holds the actual value.
            Assert.Equal(16, lv.Columns.Count);
            Assert.Equal(new[] { "SN-2", "SN-1", "SN-1" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text));
            // Sorted before comparing, so the check does not depend on the order of a product's
            // results.
            Assert.Equal(new[] { "1,5 mA", "5 V" }, lv.Items.Cast<ListViewItem>().Where(i => i.Text == "SN-1").Select(i => i.SubItems[14].Text).OrderBy(t => t));

            lv = new ListView();
            Assert.True(db1.get_data_all(lv, "ASC", "Modul-B", ""));
            Assert.Equal("6 V", lv.Items.Cast<ListViewItem>().Single().SubItems[14].Text);

            // find_data reports whether a serial exists in the product table.
            Assert.True(db1.find_data("SN-2"));
            Assert.False(db1.find_data("SN-9"));
        }

        [Fact]
        public void Fehler_werden_geloggt_und_Verbindung_neu_aufgebaut()
        {
            var db = new datenbank(alg, server, user, passwd, db_name, config_dir);
            db.create_schemata();
            // Calling it a second time on the same schema is expected to log a create_schemata
            // error rather than throw.
            db.create_schemata();
            Assert.Contains(alg.get_debug_box().Items.Cast<String>(), z => z.Contains("DATENBANK: FEHLER create_schemata() "));

            db.connect_to_DB();
            // Connected but with no tables yet, these calls return false or null and log instead
            // of throwing.
            Assert.False(db.add_product(produkt("SN-1", "Modul-A", "True")));
            Assert.False(db.get_data(new ListView(), "ASC", "", ""));
            Assert.Contains(alg.get_debug_box().Items.Cast<String>(), z => z.Contains("DATENBANK: Fehler get_data() "));
            Assert.Null(db.get_data_erg("1"));
            Assert.False(db.find_data("SN-1"));

            // The log shows the connection was null at this point, so connect_to_DB builds a new
            // one and returns true.
            Assert.True(db.connect_to_DB());
            Assert.True(im_log("DATENBANK: connect_to_DB() CONN War NULL"));
            Assert.True(db.create_produkttable(spalten()));
            // The failed add_product above stored nothing, so the serial is still not found once
            // the table exists.
            Assert.False(db.find_data("SN-1"));
        }
    }
}
