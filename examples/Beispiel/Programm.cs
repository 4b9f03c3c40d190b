/*
 * Runs one pass of an example test station from the command line. It builds a window with a result
 * list and the library's debug log, then creates the schema, the product table and the two result
 * tables. It checks each measured value against its tolerance window and stores one result row per
 * plan step, followed by the product row and a coloured image. Finally it fills the list from the
 * database and blocks in the window until it is closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Pruefsystem_allg;


namespace Beispiel
{
    // Beispiel eines Prüfplatzes, der die DLL nutzt
    // Aufruf: Beispiel.exe server user passwort datenbankname config_ordner serial
    static class Programm
    {
        [STAThread]
        static void Main(string[] args)
        {
            // One helper instance serves the whole run, and the database object takes it so that
            // its log lines land in the same debug box.
            allgemein alg = new allgemein();

            // Formular mit Debug-Log und Ergebnisliste
            Form form = new Form();
            form.Text = "Beispiel Prüfplatz";
            form.Size = new Size(1200, 600);
            ListView lst_pruefung = new ListView();
            lst_pruefung.View = View.Details;
            lst_pruefung.Dock = DockStyle.Fill;
            // The returned box is the one that add_debug_log fills, so every later log line shows
            // up in this window.
            ListBox lst_debug_log = alg.get_debug_box();
            lst_debug_log.Dock = DockStyle.Bottom;
            lst_debug_log.Height = 200;
            form.Controls.Add(lst_pruefung);
            // The Fill list is added first so that WinForms docks the bottom log before it, and
            // the result list takes only the space that is left.
            form.Controls.Add(lst_debug_log);

            // Datenbank einrichten
            Directory.CreateDirectory(args[4]);
            // args[0] to args[3] are server, user, password and database name, and args[4] is the
            // config folder, which was just created so the generated SQL files can be written
            // there.
            datenbank db = new datenbank(alg, args[0], args[1], args[2], args[3], args[4]);
            // The schema is created before connecting, the same order the database tests use.
            db.create_schemata();
            db.connect_to_DB();

            // Each entry is "name;SQL type" and becomes one product column. The values passed to
            // add_product further down must follow this order and count of eight.
            List<pruefbericht.statischer_teil> spalten = new List<pruefbericht.statischer_teil>();
            foreach (String spalte in new String[] { "Serial;VARCHAR(30)", "Modulbezeichnung;VARCHAR(30)", "Pruefer;VARCHAR(20)", "Firmware;VARCHAR(10)",
                                                     "Gesamt;VARCHAR(10)", "Bemerkung;TEXT", "Anzahl;INT", "Date_Time;TIMESTAMP" })
            {
                pruefbericht.statischer_teil teil = new pruefbericht.statischer_teil();
                teil.name = spalte.Split(';')[0];
                teil.art = spalte.Split(';')[1];
                spalten.Add(teil);
            }
            db.create_produkttable(spalten);
            db.create_ergebnis_table();
            db.create_erg_bilder_table();

            // Prüfplan: name;art;tol1;tol2;wiederholungen und gemessene Werte name;wert
            String[] toleranzen = { "Versorgung;Spannung;4.75;5.25;1", "Ruhestrom;Strom;0.001;0.02;1" };
            String[] messwerte = { "Spannung;5.02", "Strom;0.0123" };
            // With prefixes on and two decimals, FindePraefix turns 4.75 with "V" into "4,75 V"
            // and 0.001 with "A" into "1 mA".
            alg.set_prefix(true);
            alg.set_prefix_nachkomma(2);

            Boolean gesamt_ok = true;
            for (int i = 0; i < toleranzen.Length; i++)
            {
                // The first field of a plan line is dropped here: Item1 is the kind ("Spannung"),
                // Item2 and Item3 are min and max, and Item4 is the repeat count.
                Tuple<String, double, double, int> tol = alg.get_toleranz(toleranzen, i);
                // Measured values are looked up by kind. A missing kind returns -9999999, which
                // lies below every minimum here and so counts as a failure.
                Tuple<String, double> ist = alg.get_paramter(messwerte, tol.Item1);
                // The unit depends only on the kind: "Spannung" gives V, and everything else gives
                // A.
                String einheit = tol.Item1 == "Spannung" ? "V" : "A";
                // Both bounds are inclusive. For example, 5.02 lies in 4.75 to 5.25, and 0.0123
                // lies in 0.001 to 0.02.
                Boolean ok = ist.Item2 >= tol.Item2 && ist.Item2 <= tol.Item3;
                gesamt_ok = gesamt_ok && ok;

                // The step name is the first plan field ("Versorgung"), because tol.Item1 already
                // holds the kind. All values are stored as formatted text.
                db.add_ergebnis(ok, toleranzen[i].Split(';')[0], alg.FindePraefix(tol.Item2, einheit), alg.FindePraefix(tol.Item3, einheit), alg.FindePraefix(ist.Item2, einheit));
            }

            // The values are in column order. Gesamt becomes "True" or "False", Anzahl is the
            // number of plan lines, and the timestamp is formatted for the TIMESTAMP column.
            db.add_product(new List<String> { args[5], "Netzteil", Environment.UserName, "1.0", gesamt_ok.ToString(), "Beispiel",
                                              toleranzen.Length.ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });

            Bitmap bild = new Bitmap(64, 32);
            using (Graphics g = Graphics.FromImage(bild))
            {
                // The colours match the ones the result list uses for passed and failed products.
                g.Clear(gesamt_ok ? Color.YellowGreen : Color.Red);
            }
            db.add_ergebnis_image("Foto", bild);

            // Ergebnisse anzeigen
            db.get_data_all(lst_pruefung, "DESC", "", "");
            // Reports whether a product row with this serial exists.
            Boolean gefunden = db.find_data(args[5]);
            Console.WriteLine("find_data(" + args[5] + "): " + gefunden);
            alg.add_debug_log("Serial " + args[5] + " gefunden: " + gefunden);

            // Run blocks until the window closes, so the disconnect only happens afterwards.
            Application.Run(form);
            db.disconnect_to_DB();
        }
    }
}
