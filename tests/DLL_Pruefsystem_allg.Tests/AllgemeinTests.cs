/*
 * Tests the helper class allgemein. The areas covered are the debug log list and its optional
 * file, holding the scroll position, SI prefix formatting and conversion, parsing of test plan
 * lines, and starting and ending an external process. Test parallelisation is switched off for the
 * whole assembly, so test collections run one after another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Pruefsystem_allg;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DLL_Pruefsystem_allg.Tests
{
    public class AllgemeinTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test starts with a fresh helper that
        /// has prefixes off and an empty log.
        /// </summary>
        private readonly allgemein alg = new allgemein();

        [Fact]
        public void Debuglog_zeigt_Datum_und_Text_und_waehlt_letzte_Zeile()
        {
            // The box is fetched before logging, and the test then reads the same instance that
            // add_debug_log writes into.
            ListBox box = alg.get_debug_box();
            alg.add_debug_log("erste");
            alg.add_debug_log("zweite");

            Assert.Equal(2, box.Items.Count);
            String zeile = (String)box.Items[1];
            Assert.EndsWith(" - zweite", zeile);
            // Parse throws unless the part before " - " is a date in the current culture, which is
            // the real check here.
            DateTime.Parse(zeile.Substring(0, zeile.Length - " - zweite".Length));
            // Each new line selects itself while scrolling is not held.
            Assert.Equal(1, box.SelectedIndex);
        }

        [Fact]
        public void Debuglog_halten_und_Timer_waehlt_letzte_Zeile()
        {
            ListBox box = alg.get_debug_box();
            alg.add_debug_log("eins");
            alg.set_debug_log_hold_scroll(true);
            alg.add_debug_log("zwei");
            // With hold on, the selection stays on the first line even though a second line was
            // added.
            Assert.Equal(0, box.SelectedIndex);

            alg.set_debug_log_hold_scroll(false);
            // Messages are pumped for 1.5 s so the timer can fire and move the selection to the
            // newest line after hold is released.
            alg.sleep_do_events(1500);
            Assert.Equal(1, box.SelectedIndex);

            // Maus ruht auf der Liste: halten
            typeof(Control).GetMethod("OnMouseHover", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
            // After a simulated mouse hover through the protected OnMouseHover, the selection
            // stays on the second line even after waiting, so hovering acts like hold.
            alg.add_debug_log("drei");
            alg.sleep_do_events(1500);
            Assert.Equal(1, box.SelectedIndex);
        }

        [Fact]
        public void Debuglog_Datei_nur_wenn_Ordner_existiert()
        {
            String ordner = Path.Combine(Path.GetTempPath(), "pruef_log_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            String fehlt = ordner + "_fehlt";

            // A line goes to debug_log.txt only when a folder is given and exists. An empty folder
            // string means list only, and a missing folder is not created.
            alg.add_debug_log("in Datei", ordner);
            alg.add_debug_log("nur Liste", "");
            alg.add_debug_log("Ordner fehlt", fehlt);

            Assert.Equal(3, alg.get_debug_box().Items.Count);
            String[] zeilen = File.ReadAllLines(Path.Combine(ordner, "debug_log.txt"));
            Assert.Single(zeilen);
            Assert.EndsWith(" - in Datei", zeilen[0]);
            Assert.False(Directory.Exists(fehlt));
            Directory.Delete(ordner, true);
        }

        [Fact]
        public void Praefix_aus_und_an()
        {
            // With prefixes off, the number and unit are joined unchanged with no space.
            Assert.Equal("1500mA", alg.FindePraefix(1500, "mA"));

            alg.set_prefix(true);
            // 0.00123 V becomes 1.23 mV. Zero stays "0 V", and negative values keep their sign
            // (-0.005 A gives "-5 mA").
            Assert.Equal("1,23 mV", alg.FindePraefix(0.00123, "V"));
            Assert.Equal("0 V", alg.FindePraefix(0, "V"));
            Assert.Equal("-5 mA", alg.FindePraefix(-0.005, "A"));

            alg.set_prefix_nachkomma(1);
            // With one decimal, 1234567 V becomes "1,2 MV". Kilo and mega use upper-case letters.
            Assert.Equal("1,2 MV", alg.FindePraefix(1234567, "V"));
        }

        [Fact]
        public void Praefix_mit_Praefix_in_der_Einheit()
        {
            alg.set_prefix(true);
            // A prefix already in the unit is folded in first: 1500 mA is 1.5 A, and 2000 KV is 2
            // MV. "Hz" is not read as a prefix.
            Assert.Equal("1,5 A", alg.FindePraefix(1500, "mA"));
            Assert.Equal("2 MV", alg.FindePraefix(2000, "KV"));
            Assert.Equal("1,5 KHz", alg.FindePraefix(1500, "Hz"));
        }

        [Fact]
        public void SI_Umrechnung_in_beide_Richtungen()
        {
            // get_SI_einheit expresses a base-unit value in the given unit (1.5 A is 1500 mA), and
            // the third argument is the precision. get_SI_value_einheit goes the other way, from a
            // prefixed unit back to the base unit as text.
            Assert.Equal(1500, alg.get_SI_einheit(1.5, "mA"), 9);
            Assert.Equal(2, alg.get_SI_einheit(2000, "KV"), 9);
            Assert.Equal(1.5, alg.get_SI_einheit(1.5, "A"));

            Assert.Equal(new Tuple<String, String>("1,5", "A"), alg.get_SI_value_einheit(1500, "mA"));
            Assert.Equal(new Tuple<String, String>("2000", "V"), alg.get_SI_value_einheit(2, "KV"));
            Assert.Equal(new Tuple<String, String>("1,5", "V"), alg.get_SI_value_einheit(1.5, "V"));
            Assert.Equal(new Tuple<String, String>("50", "Hz"), alg.get_SI_value_einheit(50, "Hz"));
        }

        [Fact]
        public void Pruefplan_Toleranz_und_Parameter()
        {
            // Plan line format: name;kind;min;max;repeats. The minimum uses a point and the
            // maximum uses a comma, and both are expected to parse.
            String[] toleranzen = { "U_Netz;Spannung;4.5;5,5;3" };
            Assert.Equal(new Tuple<String, double, double, int>("Spannung", 4.5, 5.5, 3), alg.get_toleranz(toleranzen, 0));

            String[] parameter = { "Spannung;5", "Strom;0.25" };
            Assert.Equal(new Tuple<String, double>("Strom", 0.25), alg.get_paramter(parameter, 1));
            // Lookup by name ignores case. An unknown name returns ("", -9999999).
            Assert.Equal(new Tuple<String, double>("Strom", 0.25), alg.get_paramter(parameter, "STROM"));
            Assert.Equal(new Tuple<String, double>("", -9999999), alg.get_paramter(parameter, "Frequenz"));

            // auf einem Rechner mit Punkt als Dezimaltrenner
            System.Globalization.CultureInfo kultur = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The same calls must give the same numbers under en-US. The finally block restores
            // the thread culture so it does not leak into later tests on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                Assert.Equal(new Tuple<String, double, double, int>("Spannung", 4.5, 5.5, 3), alg.get_toleranz(toleranzen, 0));
                Assert.Equal(new Tuple<String, double>("Strom", 0.25), alg.get_paramter(parameter, 1));
                Assert.Equal(new Tuple<String, double>("Strom", 0.25), alg.get_paramter(parameter, "strom"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = kultur;
            }
        }

        [Fact]
        public void Programm_starten_und_beenden()
        {
            String ordner = Path.Combine(Path.GetTempPath(), "pruef_prog_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            // A copy of /bin/sleep under a random name lets the test find exactly its own process
            // by name. This test needs a Unix shell and chmod.
            String name = "pruef_" + Guid.NewGuid().ToString("N").Substring(0, 6);
            String programm = Path.Combine(ordner, name);
            File.Copy("/bin/sleep", programm);
            String skript = Path.Combine(ordner, "start.sh");
            // The script starts the copy in the background for 60 s and returns immediately.
            File.WriteAllText(skript, "#!/bin/sh\n" + programm + " 60 &\n");
            Process.Start("chmod", "+x " + skript + " " + programm).WaitForExit();

            alg.starte_programm(skript);
            alg.sleep_do_events(500);
            // After half a second exactly one process with that name must be running.
            Assert.Single(Process.GetProcessesByName(name));

            alg.TerminateProcess(name);
            // Waits for the process to exit, polling up to 50 times at 100 ms, which is at most 5
            // s.
            for (int i = 0; i < 50 && Process.GetProcessesByName(name).Length > 0; i++)
                alg.sleep_do_events(100);
            Assert.Empty(Process.GetProcessesByName(name));
            Directory.Delete(ordner, true);
        }
    }
}
