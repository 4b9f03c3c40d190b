/*
 * Stores and reads test results in a MySQL database through one shared MySqlConnection. The
 * constructor only builds the connection and fixes a tick-based test id. create_schemata creates
 * the database and connect_to_DB opens the connection. The three create_* methods create produkt,
 * ergebnis and ergebnis_img and leave behind the column-name lists that add_product, add_ergebnis
 * and add_ergebnis_image put into their INSERTs, so each create call must come before its add
 * call. Every row written by one instance carries the same Testid, which links a product to its
 * results and images. The get_* and find_data methods reconnect first, drop the connection on
 * errors and log each step through allgemein.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.IO;
using System.Drawing;


namespace Pruefsystem_allg
{
    public class datenbank
    {
        /// <summary>
        /// Logger that receives every DATENBANK message.
        /// </summary>
        private allgemein alg;
        /// <summary>
        /// Set to null by disconnect_to_DB and by failed reads; connect_to_DB rebuilds it from the
        /// stored settings.
        /// </summary>
        private MySqlConnection conn;
        private string server = "";
        private string user = "";
        private string passwd = "";
        private string database_name = "";
        /// <summary>
        /// Prefixed directly to file names when saving SQL text, so it must end with a path
        /// separator. Each statement is appended to its file without a line break.
        /// </summary>
        private string config_dir = "";

        /// <summary>
        /// Fixed once per instance from DateTime.Now.Ticks, a digit string of about 18 characters
        /// that fits the VARCHAR(30) Testid columns.
        /// </summary>
        private String test_id = "";
        /// <summary>
        /// Column-name lists for the INSERT statements, filled by the matching create_* method
        /// after its table is created.
        /// </summary>
        private String spalten_erg = "";
        private String spalten_pro = "";
        private String spalten_erg_img = "";

        // Konstruktor
        public datenbank(allgemein alg, string server, string user, string passwd, string database_name, string config_dir)
        {
            this.alg = alg;
            this.server = server;
            this.user = user;
            this.passwd = passwd;
            this.database_name = database_name;
            this.config_dir = config_dir;
            this.test_id = DateTime.Now.Ticks.ToString();
            this.spalten_erg = "";
            this.spalten_pro = "";
            this.spalten_erg_img = "";
            this.conn = null;

            // establish connection
            string connStr = string.Format("server={0};database={1};uid={2};pwd={3};", server, database_name.ToLower(), user, passwd);
            // The database name is lower-cased as in create_schemata, so both refer to the same
            // schema. The connection is not opened here.
            conn = new MySqlConnection(connStr);
        }


        // Sortierreihenfolge nur ASC oder DESC
        private String sortierung(String reihenfolge)
        {
            // Only these two keywords ever reach ORDER BY; e.g. "desc" gives DESC, while "" or
            // "up" give ASC.
            return reihenfolge.ToUpper() == "DESC" ? "DESC" : "ASC";
        }


        // create Database
        // https://stackoverflow.com/questions/22448218/create-database-with-c-sharp-and-mysql
        public void create_schemata()
        {
            try
            {
                alg.add_debug_log("DATENBANK: create_schemata()");

                MySqlConnection connection = null;
                // The connection string has no database, because the database may not exist yet.
                // ClearAllPools first drops pooled connections.
                string connectionString = string.Format("Server={0};User ID={1};Password={2};", server, user, passwd);
                MySql.Data.MySqlClient.MySqlConnection.ClearAllPools();
                using (connection = new MySqlConnection(connectionString))
                {
                    try
                    {
                        connection.Open();
                        // Backticks quote the name and any backtick inside it is doubled, so the
                        // whole name stays one identifier. A plain CREATE DATABASE fails if the
                        // database already exists; that error is only logged.
                        MySqlCommand command = new MySqlCommand("CREATE DATABASE `" + database_name.ToLower().Replace("`", "``") + "`", connection);
                        command.ExecuteNonQuery();

                        // close everything
                        connection.ClearAllPoolsAsync();
                        connection.ClearPoolAsync(connection);
                        // Closed in both paths before the using block disposes the connection.
                        connection.Close();
                    }

                    catch (Exception e)
                    {
                        // close everything
                        connection.ClearAllPoolsAsync();
                        connection.ClearPoolAsync(connection);
                        connection.Close();
                        alg.add_debug_log("DATENBANK: FEHLER create_schemata() " + e.Message);
                    }
                }
            }
            catch (Exception ef)
            {
                // Catches errors raised outside the inner try, such as building the connection.
                alg.add_debug_log("DATENBANK: GLOBAL FEHLER create_schemata() " + ef.Message);
            }
        }


        // Connect To database
        public Boolean connect_to_DB()
        {
            //////////////////////////////////////
            // Verbindung neu anlegen, falls sie fehlt
            if (conn == null)
            {
                // Needed after disconnect_to_DB or a failed read has set conn to null.
                string connStr = string.Format("server={0};database={1};uid={2};pwd={3};", server, database_name.ToLower(), user, passwd);
                conn = new MySqlConnection(connStr);
                alg.add_debug_log("DATENBANK: connect_to_DB() CONN War NULL");
            }
            //////////////////////////////////////
            alg.add_debug_log("DATENBANK: connect_to_DB()");

            // An already open connection returns true at once; calling Open on it would throw
            // InvalidOperationException.
            if (conn.State == ConnectionState.Open)
            {
                alg.add_debug_log("DATENBANK: connect_to_DB() ALL OK");
                return true;
            }

            // A failed Open throws rather than returning; the reading methods catch that in their
            // own try blocks.
            conn.Open();

            if (conn.State == ConnectionState.Open)
            {
                alg.add_debug_log("DATENBANK: connect_to_DB() RE OK");
                return true;
            }

            alg.add_debug_log("DATENBANK: connect_to_DB() FAILD");
            return false;
        }


        // Disconnect To database
        public Boolean disconnect_to_DB()
        {
            alg.add_debug_log("DATENBANK: disconnect_to_DB()");
            // conn must not be null here. In both outcomes it is null afterwards, so the next
            // connect_to_DB builds a new connection; false means the connection still reported
            // Open after Close.
            conn.ClearPoolAsync(conn);
            conn.ClearAllPoolsAsync();
            conn.Close();

            if (conn.State == ConnectionState.Open)
            {
                conn = null;
                return false;
            }

            conn = null;
            return true;

        }

        // Erstellt eine Produkttabelle
        public Boolean create_produkttable(List<pruefbericht.statischer_teil> lst_spalten)
        {
            // Create a table
            try
            {
                alg.add_debug_log("DATENBANK: create_produkttable()");

                // Reset so a repeated call does not append the columns twice.
                spalten_pro = "";

                // Erstelle Spalten
                for (int i = 0; i < lst_spalten.Count; i++)
                {
                    // Each entry adds "name type," in list order; that order is the order
                    // add_product's values must follow.
                    spalten_pro = spalten_pro + lst_spalten[i].name + " " + lst_spalten[i].art + ",";
                }

                // Testid is added last and made the primary key, so each instance can insert one
                // product row. A second add_product fails with a duplicate key and returns false.
                spalten_pro = spalten_pro + "Testid VARCHAR(30)";


                // Index ist in MySQL Automatisch Integer
                String query = "CREATE TABLE IF NOT EXISTS produkt (" + spalten_pro + ", CONSTRAINT Testid PRIMARY KEY (Testid));";

                // Speichere Abfrage
                File.AppendAllText(config_dir + "tet_create_Tabel_Produkt_cmd.sql", query);

                // Ausführen
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;
                // Needs an open connection from connect_to_DB; otherwise the error is logged and
                // false is returned.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;

                // Removes the type words to leave a name list for the INSERT. Example: "Serial
                // VARCHAR(20),Date_Time TIMESTAMP,Testid VARCHAR(30)" becomes "Serial ,Date_Time
                // ,Testid ". The column types in lst_spalten must be among the words removed here
                // for the result to hold only names.
                spalten_pro = spalten_pro.Replace("TIMESTAMP", "");
                spalten_pro = spalten_pro.Replace("VARCHAR(30)", "");
                spalten_pro = spalten_pro.Replace("VARCHAR(20)", "");
                spalten_pro = spalten_pro.Replace("VARCHAR(10)", "");
                spalten_pro = spalten_pro.Replace("TEXT", "");
                spalten_pro = spalten_pro.Replace("INT", "");
                spalten_pro = spalten_pro.Replace("-", "");

                alg.add_debug_log("DATENBANK: create_produkttable() OK");
                return true;
            }
            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: FEHLER create_produkttable()" + ex.Message);
                return false;


            }
        }

        // Erstellt eine Ergebnistabelle
        public Boolean create_ergebnis_table()
        {
            // Create a table
            try
            {
                alg.add_debug_log("DATENBANK: create_ergebnis_table()");

                // Erstelle Spalten
                this.spalten_erg += "ergbnis_index serial NOT NULL,";
                // Min, Max and IST are text columns, so limits and measured values are stored as
                // the strings the caller formats.
                this.spalten_erg += "Testid VARCHAR(30),";
                this.spalten_erg += "Beschreibung TEXT,";
                this.spalten_erg += "Min VARCHAR(200),";
                this.spalten_erg += "Max VARCHAR(200),";
                this.spalten_erg += "IST VARCHAR(200),";
                // The list keeps growing with +=, so the stripped form built below is only correct
                // after a single call per instance.
                this.spalten_erg += "GUT VARCHAR(30)";


                // Index ist in MySQL Automatisch Integer
                String query = "CREATE TABLE IF NOT EXISTS ergebnis (" + spalten_erg + ", CONSTRAINT ergbnis_index PRIMARY KEY (ergbnis_index));";

                // Speichere Abfrage
                File.AppendAllText(config_dir + "tet_create_Tabel_ergbnis_cmd.sql", query);

                // Ausführen
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;

                // After stripping, the list reads "Testid ,Beschreibung ,Min ,Max ,IST ,GUT", six
                // names for add_ergebnis's six parameters. The serial index column is left out so
                // MySQL numbers the rows itself.
                this.spalten_erg = this.spalten_erg.Replace("ergbnis_index serial NOT NULL,", "");
                this.spalten_erg = this.spalten_erg.Replace("VARCHAR(30)", "");
                this.spalten_erg = this.spalten_erg.Replace("VARCHAR(200)", "");
                this.spalten_erg = this.spalten_erg.Replace("TEXT", "");
                this.spalten_erg = this.spalten_erg.Replace("INT", "");

                alg.add_debug_log("DATENBANK: create_ergebnis_table() OK");
                return true;
            }
            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler create_ergebnis_table()" + ex.Message);
                return false;


            }
        }


        // Erstellt eine Ergebnis Bildtabelle
        public Boolean create_erg_bilder_table()
        {
            // Create a table
            try
            {
                alg.add_debug_log("DATENBANK: create_erg_bilder_table()");

                // Erstelle Spalten
                this.spalten_erg_img += "ergebnis_img_index serial NOT NULL,";
                this.spalten_erg_img += "Testid VARCHAR(30),";
                this.spalten_erg_img += "Beschreibung TEXT,";
                // MEDIUMBLOB holds up to 16 MB, the limit for one stored JPEG.
                this.spalten_erg_img += "Bild MEDIUMBLOB";


                // Index ist in MySQL Automatisch Integer
                String query = "CREATE TABLE IF NOT EXISTS ergebnis_img (" + spalten_erg_img + ", CONSTRAINT ergebnis_img_index PRIMARY KEY (ergebnis_img_index));";

                // Speichere Abfrage
                File.AppendAllText(config_dir + "tet_create_Tabel_ergbnis_cmd.sql", query);

                // Ausführen
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;

                // The result is "Testid ,Beschreibung ,Bild", in the order of add_ergebnis_image's
                // VALUES.
                spalten_erg_img = spalten_erg_img.Replace("ergebnis_img_index serial NOT NULL,", "");
                spalten_erg_img = spalten_erg_img.Replace("VARCHAR(30)", "");
                spalten_erg_img = spalten_erg_img.Replace("VARCHAR(200)", "");
                spalten_erg_img = spalten_erg_img.Replace("TEXT", "");
                spalten_erg_img = spalten_erg_img.Replace("INT", "");
                spalten_erg_img = spalten_erg_img.Replace(" BLOB(200)" ,"");
                spalten_erg_img = spalten_erg_img.Replace(" MEDIUMBLOB", "");

                alg.add_debug_log("DATENBANK: create_erg_bilder_table() OK");
                return true;
            }
            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler create_erg_bilder_table()" + ex.Message);
                return false;


            }
        }



        public Boolean add_product(List<String> data)
        {
            // Create Data
            String string_data = "";

            for (int i = 0; i < data.Count; i++)
            {
                // One placeholder per value; with three values the list is
                // "@wert0,@wert1,@wert2,@Testid".
                string_data += "@wert" + i.ToString() + ",";
            }

            // Test-ID anhängen
            string_data += "@Testid";

            try
            {
                alg.add_debug_log("DATENBANK: add_product()");

                // data.Count must equal the number of lst_spalten entries and follow the same
                // order, because values are matched to column names by position.
                String query = "INSERT INTO produkt(" + this.spalten_pro + ") VALUES (" + string_data + ");";

                // Speichere Abfrage
                File.AppendAllText(config_dir + "tet_insert_produkt_value_cmd.sql", query);

                // Insert
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;
                for (int i = 0; i < data.Count; i++)
                {
                    // A null value is stored as an empty string.
                    cmd.Parameters.AddWithValue("@wert" + i.ToString(), data[i] ?? "");
                }
                cmd.Parameters.AddWithValue("@Testid", test_id);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;

                alg.add_debug_log("DATENBANK: add_product() OK");
                return true;
            }

            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler add_product() " + ex.Message);
                return false;
            }

        }


        public Boolean add_ergebnis(Boolean geprueft_ok, String beschreibung, String min, String max, String ist)
        {
            // Create Data
            String string_data = "@Testid,@Beschreibung,@Min,@Max,@IST,@GUT";

            try
            {
                alg.add_debug_log("DATENBANK: add_ergebnis()");

                String query = "INSERT INTO ergebnis(" + this.spalten_erg + ") VALUES (" + string_data + ");";

                // Speichere Abfrage
                File.AppendAllText(config_dir + "tet_insert_ergebnis_value_cmd.sql", query);

                // Insert
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;
                cmd.Parameters.AddWithValue("@Testid", this.test_id);
                cmd.Parameters.AddWithValue("@Beschreibung", beschreibung ?? "");
                cmd.Parameters.AddWithValue("@Min", min ?? "");
                cmd.Parameters.AddWithValue("@Max", max ?? "");
                cmd.Parameters.AddWithValue("@IST", ist ?? "");
                // Stored as the text "True" or "False".
                cmd.Parameters.AddWithValue("@GUT", geprueft_ok.ToString());
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;

                alg.add_debug_log("DATENBANK: add_ergebnis() OK");
                return true;
            }

            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler add_ergebnis() " + ex.Message);
                return false;
            }

        }


        public byte[] imageToByte(System.Drawing.Image img)
        {


            // Drawing onto a new 24-bit RGB bitmap drops any alpha channel before JPEG encoding;
            // the returned bytes are the encoded file.
            Bitmap tmpbmp = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics G = Graphics.FromImage(tmpbmp);
            G.DrawImageUnscaled(img, 0, 0);
            G.Dispose();

            using (var stream = new System.IO.MemoryStream())
            {
                tmpbmp.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                tmpbmp.Dispose();
                return stream.ToArray();
            }
        }


        public Boolean add_ergebnis_image(String beschreibung, System.Drawing.Bitmap image)
        {
            // Create Data
            byte[] bytearry_image = this.imageToByte(image);

            try
            {
                alg.add_debug_log("DATENBANK: add_ergebnis_image()");

                String query = "INSERT INTO ergebnis_img(" + this.spalten_erg_img + ") VALUES(@Testid,@Beschreibung,@Bild);";
                

                // Speichere Abfrage
                File.AppendAllText(config_dir + "tet_insert_ergebnis_img_cmd.sql", query);

                // Insert
                MySqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = query;


                MySqlParameter param_testid = cmd.CreateParameter();
                param_testid.ParameterName = "@Testid";
                param_testid.Value = test_id;
                param_testid.Size = test_id.Length;
                param_testid.DbType = DbType.String;
                cmd.Parameters.Add(param_testid);

                MySqlParameter param_beschrei = cmd.CreateParameter();
                param_beschrei.ParameterName = "@Beschreibung";
                param_beschrei.Value = beschreibung;
                // A null beschreibung throws here at .Length; the catch logs it and returns false.
                param_beschrei.Size = beschreibung.Length;
                param_beschrei.DbType = DbType.String;
                cmd.Parameters.Add(param_beschrei);

                MySqlParameter param_bild = cmd.CreateParameter();
                param_bild.ParameterName = "@Bild";
                param_bild.Value = bytearry_image;
                param_bild.Size = bytearry_image.Length;
                param_bild.DbType = DbType.Binary;
                cmd.Parameters.Add(param_bild);


                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;

                alg.add_debug_log("DATENBANK: add_ergebnis_image() OK");
                return true;
            }

            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler add_ergebnis_image() " + ex.Message);
                return false;
            }
        }


        // Sucht in der Datenbank nach dem Produkt und gibt es in einem listview wieder
        public Boolean get_data(ListView lst_pruefung, String reihenfolge, String modulbezeichnung, String search_pattern)
        {
            try
            {
                alg.add_debug_log("DATENBANK: get_data()");

                // The return value is not checked; if Open fails, the exception lands in this
                // method's catch.
                this.connect_to_DB();

                // Abfrage
                MySqlCommand cmd;

                // search_pattern is inserted as raw SQL. With a module it follows "AND " and must
                // end with a space before ORDER BY. Without a module it follows "produkt"
                // directly, so it must start with a space and carry its own WHERE.
                if (search_pattern == "")
                {
                    if (modulbezeichnung != "")
                        cmd = new MySqlCommand("SELECT * FROM produkt WHERE Modulbezeichnung = @Modulbezeichnung  ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                    else
                        cmd = new MySqlCommand("SELECT * FROM produkt  ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                }
                else
                {
                    if (modulbezeichnung != "")
                        cmd = new MySqlCommand("SELECT * FROM produkt WHERE Modulbezeichnung = @Modulbezeichnung AND " + search_pattern + "ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                    else
                        cmd = new MySqlCommand("SELECT * FROM produkt" + search_pattern + "ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                }

                // Always added, even in queries that don't use it; the module name is matched in
                // lower case.
                cmd.Parameters.AddWithValue("@Modulbezeichnung", modulbezeichnung.ToLower());


                MySqlDataReader rdr = cmd.ExecuteReader();

                // Column headers are added only while reading the first row, so an empty result
                // adds none. Existing columns and items are never cleared, so repeated calls
                // append to them.
                int z = 0;
                // Ergebnis Schleife
                while (rdr.Read())
                {
                    string[] items = new string[rdr.FieldCount];

                    // Einträge
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        try
                        {
                            // A database NULL becomes an empty string through DBNull.ToString.
                            items[i] = rdr[i].ToString();

                            // Erster-Schleifen-Durchlauf
                            if (z == 0)
                            {
                                // Spaltenname hinzufügen
                                lst_pruefung.Columns.Add(rdr.GetName(i), 100, HorizontalAlignment.Left);
                            }
                        }
                        catch
                        {
                            items[i] = "fehler" + i.ToString();
                        }

                    }

                    // Reads column 7, so a result with fewer than eight columns throws; the catch
                    // logs this and returns false.
                    System.Console.Write("{0}\t{1} \n", rdr[0], rdr[7]);

                    ListViewItem item = new ListViewItem(items);

                    // A fifth column of "True" colours the row yellow-green; any other value
                    // colours it red.
                    if (items[4] == "True")
                        item.BackColor = Color.YellowGreen;
                    else
                    {
                        item.BackColor = Color.Red;
                    }
                    lst_pruefung.Items.Add(item);


                    z++;
                }

                // close Reader
                rdr.Close();
                rdr.Dispose();

                alg.add_debug_log("DATENBANK: get_data() OK");
                return true;
            }
            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler get_data() " + ex.Message);
                // Dropping the connection makes the next connect_to_DB build a new one.
                disconnect_to_DB();
                return false;
            }
        }


         // Sucht in der Datenbank nach dem Produkt und gibt es in einem listview wieder
        public Boolean get_data_all(ListView lst_pruefung, String reihenfolge, String modulbezeichnung, String search_pattern)
        {
            try
            {
                alg.add_debug_log("DATENBANK: get_data_all()");

                this.connect_to_DB();



                // Abfrage
                MySqlCommand cmd;


                // Joins each product to its result rows by Testid, giving one list row per
                // ergebnis row. In the no-module branch, the pattern must start with " WHERE ..."
                // because " AND pr.Testid = erg.Testid" is appended after it.
                if (search_pattern == "")
                {
                    if (modulbezeichnung != "")
                        cmd = new MySqlCommand("SELECT pr.*, erg.* FROM produkt as pr, ergebnis as erg  WHERE pr.Testid = erg.Testid AND Modulbezeichnung = @Modulbezeichnung  ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                    else
                        cmd = new MySqlCommand("SELECT pr.*, erg.*  FROM produkt as pr, ergebnis as erg WHERE pr.Testid = erg.Testid ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                }
                else
                {
                    if (modulbezeichnung != "")
                        cmd = new MySqlCommand("SELECT pr.*, erg.*  FROM produkt as pr, ergebnis as erg  WHERE pr.Testid = erg.Testid AND  Modulbezeichnung = @Modulbezeichnung AND " + search_pattern + "ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                    else
                        cmd = new MySqlCommand("SELECT pr.*, erg.*  FROM produkt as pr, ergebnis as erg" + search_pattern + " AND pr.Testid = erg.Testid ORDER BY Date_Time " + sortierung(reihenfolge) + " ", conn);
                }

                cmd.Parameters.AddWithValue("@Modulbezeichnung", modulbezeichnung.ToLower());


                MySqlDataReader rdr = cmd.ExecuteReader();

                int z = 0;

                // Ergebnis Schleife
                while (rdr.Read())
                {
                    // The row holds all produkt columns and then all ergebnis columns, so Testid
                    // appears twice.
                    string[] items = new string[rdr.FieldCount];

                    // Einträge
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        try
                        {
                            items[i] = rdr[i].ToString();

                            // Erster-Schleifen-Durchlauf
                            if (z == 0)
                            {
                                // Spaltenname hinzufügen
                                lst_pruefung.Columns.Add(rdr.GetName(i), 100, HorizontalAlignment.Left);
                            }
                        }
                        catch
                        {
                            items[i] = "fehler" + i.ToString();
                        }

                    }

                    System.Console.Write("{0}\t{1} \n", rdr[0], rdr[7]);


                    ListViewItem item = new ListViewItem(items);

                    if (items[4] == "True")
                        item.BackColor = Color.YellowGreen;
                    else
                    {
                        item.BackColor = Color.Red;
                    }
                    lst_pruefung.Items.Add(item);


                    z++;


                }

                // close Reader
                rdr.Close();
                rdr.Dispose();
                alg.add_debug_log("DATENBANK: get_data_all() OK");
                return true;
            }
            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler get_data_all() " + ex.Message);
                disconnect_to_DB();
                return false;
            }
        }


        // Sucht in der Datenbank nach dem Ergebnissen
        public List<String[]> get_data_erg(String test_id)
        {
            try
            {
                alg.add_debug_log("DATENBANK: get_data_erg()");

                List<string[]> Rows = new List<string[]>();

                this.connect_to_DB();

                // Ordering by the auto-numbered index returns the results in insertion order.
                string query = "SELECT * FROM ergebnis WHERE Testid = @Testid  ORDER BY ergbnis_index ";

                
                
                // Abfrage
                MySqlCommand cmd = new MySqlCommand(query, conn);
                // Tick-based ids are all digits, so lower-casing leaves them unchanged.
                cmd.Parameters.AddWithValue("@Testid", test_id.ToLower());

                
                MySqlDataReader rdr = cmd.ExecuteReader();

                // Ergebnis Schleife
                while (rdr.Read())
                {
                    string[] items = new string[rdr.FieldCount];

                    // Einträge
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        try
                        {
                            items[i] = rdr[i].ToString();
                        }
                        catch
                        {
                            items[i] = "fehler" + i.ToString();
                        }

                    }

                    Rows.Add(items);
                }

                alg.add_debug_log("DATENBANK: get_data_erg()");
                // close Reader
                rdr.Close();
                rdr.Dispose();

                return Rows;
            }
            catch (Exception ex)
            {
                alg.add_debug_log("DATENBANK: Fehler get_data_erg() " + ex.Message);
                disconnect_to_DB();
                // null marks a failure, while a test id with no results gives an empty list.
                return null;
            }
        }


        /// <summary>
        /// Returns true when at least one produkt row has the given Serial; errors also return
        /// false, so they can't be told apart from "not found".
        /// </summary>
        public Boolean find_data(String search_serial)
        {
            // Declared outside the try so the row count is still readable after the reader is
            // closed.
            int z = 0;
            try
            {
                alg.add_debug_log("DATENBANK: find_data()");


                this.connect_to_DB();

                // Abfrage
                MySqlCommand cmd = new MySqlCommand("SELECT * FROM produkt WHERE Serial = @Serial ", conn);
                cmd.Parameters.AddWithValue("@Serial", search_serial ?? "");

                MySqlDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    // Like in get_data, a row with fewer than eight columns throws here and ends
                    // in the catch.
                    System.Console.Write("{0}\t{1} \n", rdr[0], rdr[7]);

                    z++;
                }

                alg.add_debug_log("DATENBANK: find_data() OK");
                // close Reader
                rdr.Close();
                rdr.Dispose();
            }
            catch
            {
                alg.add_debug_log("DATENBANK: find_data() Error");
                disconnect_to_DB();
                return false;
            }

            if (z > 0)
                return true;

            return false;
        }

    }
}
