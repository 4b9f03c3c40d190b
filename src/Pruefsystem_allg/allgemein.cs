/*
 * Provides shared helpers for the test system: a timestamped debug log held in a ListBox,
 * conversion and display of SI unit prefixes, parsing of semicolon-separated tolerance and
 * parameter lines, a wait that keeps the UI responsive, and starting or ending processes. The
 * constructor creates the ListBox together with a one-second Forms timer. Both the timer and
 * add_debug_log select the last list entry, so the view follows new lines until
 * debug_log_hold_scroll is set. A mouse hover sets that flag and set_debug_log_hold_scroll can
 * clear it again. FindePraefix relies on get_SI_value_einheit and on the flags set by set_prefix
 * and set_prefix_nachkomma.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Diagnostics;
using System.Net.NetworkInformation;


namespace Pruefsystem_allg
{
    public class allgemein
    {
        // Globale Variblen
        public ListBox lst_debug_log;
        /// <summary>
        /// System.Windows.Forms.Timer, so its Tick runs on the thread that owns the message loop.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// When false, FindePraefix skips all scaling and returns the raw value followed by the
        /// unit.
        /// </summary>
        private Boolean praefix = false;
        /// <summary>
        /// Decimal places for Math.Round in FindePraefix; only 0 to 15 are accepted there, and any
        /// other value falls back to 3.
        /// </summary>
        private int nachkommastellen = 3;
        /// <summary>
        /// While true, neither the timer nor add_debug_log moves the selection, so the user can
        /// read older lines.
        /// </summary>
        private Boolean debug_log_hold_scroll = false;

        // Globale Funktionen
        public allgemein() // KONSTRUKTOR
        {
            // The list is only created here; callers place it on a form through get_debug_box or
            // the public field.
            this.lst_debug_log = new ListBox();

            // Hovering freezes auto-scrolling; nothing in this class clears the flag again except
            // set_debug_log_hold_scroll(false).
            lst_debug_log.MouseHover += new EventHandler(lst_debug_log_MouseHover);

            /////////////////////////
            // TIMER DEBUG-Log
            this.timer = new Timer();
            // The timer starts at once and re-selects the last entry every 1000 ms, so the list
            // catches up even if an entry was added without scrolling.
            this.timer.Interval = 1000; // in milliseconds
            this.timer.Enabled = true;
            this.timer.Tick += new EventHandler(timer_Tick);
            /////////////////////////
        }

        private void lst_debug_log_MouseHover(object sender, EventArgs e)
        {
            debug_log_hold_scroll = true;
        }

        // TIMER DEBUG-Log
        private void timer_Tick(object sender, EventArgs e)
        {
            // The selection is first set directly; if that throws, it is retried on the list's own
            // thread via Invoke, and a second failure is ignored.
            try
            {
                if (!debug_log_hold_scroll)
                {
                    // Count - 1 is the last row; on an empty list this is -1, which just clears
                    // the selection.
                    lst_debug_log.SelectedIndex = lst_debug_log.Items.Count - 1;
                }
            }
            catch
            {
                try
                {
                    this.lst_debug_log.Invoke((MethodInvoker)delegate
                    {
                        if (!debug_log_hold_scroll)
                        {
                            lst_debug_log.SelectedIndex = lst_debug_log.Items.Count - 1;
                        }
                    });
                }
                catch
                {

                }
            }
        }

        // WARTEFUNKTION
        public void sleep_do_events(int sleep)
        {
            // Waits until sleep milliseconds have passed, calling DoEvents so the form keeps
            // repainting and handling input, and Sleep(1) so the loop does not spin a core; sleep
            // <= 0 returns at once. Events handled here can run other handlers before the wait
            // ends.
            Stopwatch uhr = Stopwatch.StartNew();
            while (uhr.ElapsedMilliseconds < sleep)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }


        // Debug Log Pausieren
        public void set_debug_log_hold_scroll(Boolean scroll)
        {
            debug_log_hold_scroll = scroll;
        }


        // Prefix-Funktion
        public void set_prefix(Boolean enable)
        {
            this.praefix = enable;
        }


        // Anzahlkomastellen
        public void set_prefix_nachkomma(int stellen)
        {
            // No range check here; FindePraefix falls back to 3 places when Math.Round rejects the
            // value.
            nachkommastellen = stellen;
        }


        // Prefix-Funktion
        public double get_SI_einheit(double wert, String einheit)
        {
            // Turns a value in the base unit into the prefixed unit named by einheit. Only
            // two-character units whose first character is m, µ, n, K, M or G are scaled; anything
            // else is returned unchanged. Example: 0.25 with "mA" gives 250.
            if (einheit.Length == 2)
            {
                if (einheit[0] == 'm')
                {
                    wert = wert * 1000;
                }

                else if (einheit[0] == 'µ')
                {
                    wert = wert * 1000 * 1000;
                }

                else if (einheit[0] == 'n')
                {
                    wert = wert * 1000 * 1000 * 1000;
                }

                else if (einheit[0] == 'K')
                {
                    wert = wert * 0.001;
                }

                else if (einheit[0] == 'M')
                {
                    wert = wert * 0.001 * 0.001;
                }

                else if (einheit[0] == 'G')
                {
                    wert = wert * 0.001 * 0.001 * 0.001;
                }
            }

            return wert;
        }


        // Prefix-Funktion
        public Tuple<String, String> get_SI_value_einheit(double wert, String einheit)
        {
            // The inverse of get_SI_einheit: it scales a prefixed value to the base unit and
            // removes the prefix letter. Example: (4700, "mV") gives ("4.7", "V"), with the
            // decimal mark of the current culture. Units that don't match, such as "Hz", are kept
            // whole.
            if (einheit.Length == 2 && "mµnKMG".IndexOf(einheit[0]) >= 0)
            {
                if (einheit[0] == 'm')
                {
                    wert = wert * 0.001;
                }

                else if (einheit[0] == 'µ')
                {
                    wert = wert * 0.001 * 0.001;
                }

                else if (einheit[0] == 'n')
                {
                    wert = wert * 0.001 * 0.001 * 0.001;
                }

                else if (einheit[0] == 'K')
                {
                    wert = wert * 1000;
                }

                else if (einheit[0] == 'M')
                {
                    wert = wert * 1000 * 1000;
                }

                else if (einheit[0] == 'G')
                {
                    wert = wert * 1000 * 1000 * 1000;
                }

                einheit = einheit[1].ToString();
            }
            // The custom format "0." followed by 339 '#' prints the value without exponent
            // notation and drops trailing zeros, so tiny values such as 1e-9 come out as plain
            // decimals.
            return new Tuple<String,String>(wert.ToString("0." + new string('#', 339)), einheit);
        }

        // Prefix-Funktion
        public String FindePraefix(double wert, String einheit)
        {
            String praefix_einheit = "";

            // Prefix mode is off: no space and no scaling, e.g. (0.0047, "V") gives "0.0047V".
            if (praefix == false)
            {
                return wert.ToString() + einheit;
            }

            else
            {
                // anhand der alten Einheit
                // Berechne den Wert in SI einheit
                Tuple<String, String> si = get_SI_value_einheit(wert, einheit);
                // Parsed with the current culture, which is the same culture ToString used in
                // get_SI_value_einheit, so the round trip keeps the value.
                wert = double.Parse(si.Item1);

                // Lösche den Präfix der alten Einheit
                einheit = si.Item2;

                // Counts steps of 1000, so the final wert times 1000^potenz_exp equals the SI
                // value. Each ×1000 lowers the count and each ×0.001 raises it. Example: 0.0047 V
                // becomes 4.7 with potenz_exp -1, which gives "m".
                int potenz_exp = 0;

                // Anhand des Wertes bestimmen Sie einen anderen SI-Faktor
                if (wert != 0)
                {
                    // 1 <= Wert < 1000
                    if (wert > 0)
                    {
                        // Positive values are brought into the range [1, 1000); zero skips both
                        // loops and keeps exponent 0.
                        while (wert < 1)
                        {
                            wert = wert * 1000;
                            potenz_exp--;
                        }

                        while (wert >= 1000)
                        {
                            wert = wert * 0.001;
                            potenz_exp++;
                        }
                    }

                    else
                    {
                        // Negative values are mirrored into (-1000, -1]. Example: -0.5 A becomes
                        // -500 with exponent -1, giving "-500 mA".
                        while (wert > (-1))
                        {
                            wert = wert * 1000;
                            potenz_exp--;
                        }

                        while (wert <= (-1000))
                        {
                            wert = wert * 0.001;
                            potenz_exp++;
                        }
                    }
                }

                // Maps each power of 1000 to its SI prefix letter, from y (10^-24) to Y (10^24),
                // using upper-case K for kilo as in the conversion methods.
                switch (potenz_exp)
                {
                    case -8:
                        praefix_einheit = "y";
                        break;
                    case -7:
                        praefix_einheit = "z";
                        break;
                    case -6:
                        praefix_einheit = "a";
                        break;
                    case -5:
                        praefix_einheit = "f";
                        break;
                    case -4:
                        praefix_einheit = "p";
                        break;
                    case -3:
                        praefix_einheit = "n";
                        break;
                    case -2:
                        praefix_einheit = "µ";
                        break;
                    case -1:
                        praefix_einheit = "m";
                        break;
                    case 0:
                        praefix_einheit = "";
                        break;
                    case 1:
                        praefix_einheit = "K";
                        break;
                    case 2:
                        praefix_einheit = "M";
                        break;
                    case 3:
                        praefix_einheit = "G";
                        break;
                    case 4:
                        praefix_einheit = "T";
                        break;
                    case 5:
                        praefix_einheit = "P";
                        break;
                    case 6:
                        praefix_einheit = "E";
                        break;
                    case 7:
                        praefix_einheit = "Z";
                        break;
                    case 8:
                        praefix_einheit = "Y";
                        break;
                    default:
                        praefix_einheit = "";
                        break;
                }

                // Math.Round throws ArgumentOutOfRangeException for a digit count outside 0 to 15,
                // so a bad set_prefix_nachkomma value falls back to 3 places.
                try
                {
                    wert = Math.Round(wert, nachkommastellen);
                }
                catch
                {
                    wert = Math.Round(wert, 3);
                }

                // The result has a space before the unit, e.g. "4.7 mV", unlike the unprefixed
                // branch.
                return (wert.ToString() + " " + praefix_einheit + einheit);
            }
        }


        // Debug Box holen
        public ListBox get_debug_box()
        {
            return lst_debug_log;
        }


        // Debug hinzufügen
        public void add_debug_log(String text, String save_log_pfad)
        {
            // The entry always goes to the list. It is written to the file only when the path is
            // non-empty and names an existing directory; otherwise the file step is skipped
            // without notice.
            add_debug_log(text);

            if (save_log_pfad != "")
            {
                try
                {
                    if (Directory.Exists(save_log_pfad))
                    {
                        // DoEvents before and after the write lets pending window messages run
                        // around the file access.
                        Application.DoEvents();
                        // OK Log Datein hinzfügen 
                        File.AppendAllText(save_log_pfad + "\\debug_log.txt", DateTime.Now.ToString() + " - " + text + "\r\n");
                        Application.DoEvents();
                    }
                }
                catch (Exception ex)
                {
                    // File errors are reported in a modal message box that shows this method's
                    // name.
                    MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name + ": " + "\n" + ex.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }


        // Debug hinzufügen
        public void add_debug_log(String text)
        {
            try
            {
                // Calls from other threads are marshalled to the list's thread with Invoke, which
                // blocks until the add is done. Any exception is swallowed and the entry is lost.
                if (lst_debug_log.InvokeRequired)
                {
                    this.lst_debug_log.Invoke((MethodInvoker)delegate
                    {
                        lst_debug_log.Items.Add(DateTime.Now.ToString() + " - " + text);

                        if (!debug_log_hold_scroll)
                        {
                            lst_debug_log.SelectedIndex = lst_debug_log.Items.Count - 1;

                        }
                    });
                }
                else
                {
                    lst_debug_log.Items.Add(DateTime.Now.ToString() + " - " + text);
                    if (!debug_log_hold_scroll)
                    {
                        lst_debug_log.SelectedIndex = lst_debug_log.Items.Count - 1;

                    }
                
                }
            }
            catch
            {
            }
        }

        // Toleranzen der aktuellen Prüf zurück geben
        public Tuple<String, double, double, int> get_toleranz(String[] toleranzen, int nr)
        {
            // Expected line: field 0 (not read); field 1 the kind; fields 2 and 3 the two
            // tolerances; field 4 the repetition count. Fewer than five fields, or an nr out of
            // range, throws IndexOutOfRangeException, and nothing here catches it.
            String[] aktuelle_tol = toleranzen[nr].Split(';');

            String art;
            double tol1;
            double tol2;
            int wiederholungen;

            art = aktuelle_tol[1];
            // de-DE reads ',' as the decimal mark and '.' as a group separator, which
            // NumberStyles.Any allows, so an unreplaced "1.5" would parse as 15. After the
            // Replace, both "1.5" and "1,5" give 1.5.
            tol1 = double.Parse(aktuelle_tol[2].Replace('.', ','), NumberStyles.Any, CultureInfo.GetCultureInfo("de-DE"));
            tol2 = double.Parse(aktuelle_tol[3].Replace('.', ','), NumberStyles.Any, CultureInfo.GetCultureInfo("de-DE"));
            // Throws FormatException if the field isn't a whole number.
            wiederholungen = Convert.ToInt32(aktuelle_tol[4]);

            return new Tuple<string, double, double, int>(art, tol1, tol2, wiederholungen);
        }

        // Parameter der aktuellen Prüfung zurück geben
        public Tuple<String, double> get_paramter(String[] parameter, int nr)
        {
            // Expected line: "name;value"; field 1 is parsed the same way as the tolerances.
            String[] aktuelle_param = parameter[nr].Split(';');

            String name;
            double wert;

            name = aktuelle_param[0];
            wert = double.Parse(aktuelle_param[1].Replace('.', ','), NumberStyles.Any, CultureInfo.GetCultureInfo("de-DE"));

            return new Tuple<string, double>(name, wert);
        }

        // Parameter der aktuellen Prüfung zurück geben
        public Tuple<String, double> get_paramter(String[] parameter, String name)
        {
            // Linear scan with a case-insensitive name match via ToLower. The first matching line
            // wins, and only that line's value field is parsed.
            for (int i = 0; i < parameter.Count(); i++)
            {
                String[] aktuelle_param = parameter[i].Split(';');

                if ((aktuelle_param[0]).ToLower() == name.ToLower())
                {
                    String name_z;
                    double wert;

                    name_z = aktuelle_param[0];
                    wert = double.Parse(aktuelle_param[1].Replace('.', ','), NumberStyles.Any, CultureInfo.GetCultureInfo("de-DE"));

                    return new Tuple<string, double>(name_z, wert);
                }
            }

            // Returned when no line matches; callers can detect this by the empty name.
            return new Tuple<string, double>("", -9999999);
        }


        // Starte Programm
        public void starte_programm(String programmpfad)
        {
            // Exceptions from Process.Start, e.g. for a missing file, go to the caller.
            Process.Start(programmpfad);
        }


        public void TerminateProcess(String processName)
        {
            // The name is given without extension. CloseMainWindow asks each windowed instance to
            // close; after 500 ms, any instance still running is killed. With no matching process,
            // nothing happens.
            Process[] ps = Process.GetProcessesByName(processName);

            foreach (var p in ps)
            {
                p.CloseMainWindow();
            }

            // Wait for the processes to quit
            System.Threading.Thread.Sleep(500);

            // Get the processes that are still running
            ps = Process.GetProcessesByName(processName);

            // Terminate them without asking
            foreach (var p in ps)
            {
                p.Kill();
            }
        }
    }
}
