/*
 * Refreshes a comparison copy of a MySQL database from an SQL dump and brings the per-year tables
 * of winlocal_100100 in line with it. ImportSQLFile recreates winlocal_compare, feeds the dump to
 * the mysql client through a hidden cmd.exe and polls the table count, then calls
 * DatabaseChangesControl. That method pairs each compare table with its winlocal_100100
 * counterpart for every year and passes a mysqldiff command line built by CompareTables to
 * ApplyDatabaseChanges. ApplyDatabaseChanges runs the diff, then either executes the returned SQL
 * or copies a missing table's CREATE statement. EntryAndProgDBUpdate runs a separate
 * semicolon-split script, and errors caught in these methods are appended to a daily log by
 * MySQLLOGWriter.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WLSBoostrapper.Helper
{
    public class MySQLHelper
    {
        /// <summary>
        /// Two strings pin a default database; the third has none, so server-level statements such
        /// as the schema lookup and CREATE DATABASE work whether or not winlocal_compare exists.
        /// </summary>
        private string connectionString100100 = "SERVER=localhost;UID=root;PASSWORD=DB_PASSWORD;CHARSET=utf8;DATABASE=winlocal_100100;DEFAULT COMMAND TIMEOUT=2000;";
        private string connectionStringCompare = "SERVER=localhost;UID=root;PASSWORD=DB_PASSWORD;CHARSET=utf8;DATABASE=winlocal_compare;DEFAULT COMMAND TIMEOUT=2000;";
        private string connectionStringPure = "SERVER=localhost;UID=root;PASSWORD=DB_PASSWORD;CHARSET=utf8;DEFAULT COMMAND TIMEOUT=2000;";

        /// <summary>
        /// Created once per instance but not opened here; each method opens the one it needs and
        /// checks State first in most places.
        /// </summary>
        private MySqlConnection connection100100;
        private MySqlConnection connectionCompare;
        private MySqlConnection connectionPure;

        private Label baseLabel;
        /// <summary>
        /// Static, so it is shared by every instance; ImportSQLFile sets it and
        /// DatabaseChangesControl reads it, so calling the latter first with no earlier import
        /// leaves it null.
        /// </summary>
        private static ProgressBar progBar;

        /// <summary>
        /// The label receives status text written directly from import and comparison.
        /// </summary>
        public MySQLHelper(ref Label lbl)
        {
            this.baseLabel = lbl;
            Initialize();
        }

        //Initialize values
        private void Initialize()
        {
            this.connection100100 = new MySqlConnection(connectionString100100);
            this.connectionCompare = new MySqlConnection(connectionStringCompare);
            this.connectionPure = new MySqlConnection(connectionStringPure);
        }

        public bool ImportSQLFile(string filePath, ProgressBar progB)
        {
            MySQLHelper.progBar = progB;
            // Opened without a State check, so the connection must be closed on entry; a second
            // call on the same instance would find it already open.
            connectionPure.Open();
            MySqlCommand cmd = new MySqlCommand(string.Format("SET FOREIGN_KEY_CHECKS=0; SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = '{0}'", "winlocal_compare"), connectionPure);
            // ExecuteScalar returns null when no schema row matches, which means winlocal_compare
            // is absent and there is nothing to drop.
            var existenceDB = cmd.ExecuteScalar();
            if (existenceDB != null)
            {
                if (connectionCompare.State != ConnectionState.Open) connectionCompare.Open();
                cmd = new MySqlCommand(string.Format("SET FOREIGN_KEY_CHECKS=0; DROP DATABASE {0};", "winlocal_compare"), connectionCompare);
                cmd.ExecuteNonQuery();
            }

            // Recreating the schema empty means the table count polled below reflects only tables
            // created by this dump.
            cmd = new MySqlCommand(string.Format("CREATE DATABASE IF NOT EXISTS `{0}`;", "winlocal_compare"), connectionPure);
            cmd.ExecuteNonQuery();

            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.Start();
            // The client path starts at the root of the drive holding the user profile, for
            // example C:\ when the profile is on C:. Quotes are stripped from filePath so the
            // redirect target can be wrapped in quotes, and a null path becomes empty.
            p.StandardInput.WriteLine(string.Format("{0}BeldelixServer/MySQL/bin/mysql.exe --user=root --password=DB_PASSWORD --default-character-set=utf8 winlocal_compare < \"{1}\"", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), (filePath ?? string.Empty).Replace("\"", "")));
            p.StandardInput.Flush();
            // Closing stdin ends the cmd session after this single command, so HasExited becomes
            // true once the import finishes.
            p.StandardInput.Close();

            // Polls every 5 seconds. At 300 tables with the process still running it sleeps again,
            // and at 420 it stops even if the process is still running. HasExited is read before
            // the count, so a process that ends between the two reads is counted once more on the
            // next pass before the method gives up.
            while (true)
            {
                bool importEnded = p.HasExited;
                cmd = new MySqlCommand("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = 'winlocal_compare';", connectionPure);
                object tableCount = cmd.ExecuteScalar();
                this.baseLabel.Text = string.Format("Tablo sayısı hesaplanıyor.. {0}/420", tableCount);
                if (Convert.ToInt32(tableCount) >= 420)
                {
                    break;
                }
                if (importEnded)
                {
                    //the import ended short of the tables, so there is nothing complete to compare with
                    p.Close();
                    return false;
                }
                System.Threading.Thread.Sleep(5000);
            }
            // Close releases the Process handle without waiting for cmd to exit.
            p.Close();

            return DatabaseChangesControl();

        }

        /// <summary>
        /// Always returns true; individual table failures surface only through the log written by
        /// ApplyDatabaseChanges.
        /// </summary>
        public bool DatabaseChangesControl()
        {

            this.baseLabel.Text = "Veritabanı karşılaştırılması yapılıyor...";

            List<string> yearListBDB = new List<string>();
            //first, read data from 100100 db
            if (connection100100.State != ConnectionState.Open) connection100100.Open();
            // The winlocal_100100 years stay strings because they are only appended as table-name
            // suffixes.
            MySqlCommand cmdDDB = new MySqlCommand("SET FOREIGN_KEY_CHECKS=0; SELECT dnm_donem FROM `tbdonem`", this.connection100100);
            MySqlDataReader readerDDB = cmdDDB.ExecuteReader();
            while (readerDDB.Read())
            {
                yearListBDB.Add(readerDDB[0].ToString());
            }
            readerDDB.Close();

            List<int> yearListCDB = new List<int>();
            //first, read data from compare db
            if (connectionCompare.State != ConnectionState.Open) connectionCompare.Open();
            MySqlCommand cmdCDB = new MySqlCommand("SET FOREIGN_KEY_CHECKS=0; use winlocal_compare; SELECT dnm_donem FROM `tbdonem`", this.connectionCompare);
            MySqlDataReader readerCDB = cmdCDB.ExecuteReader();
            while (readerCDB.Read())
            {
                // Compare years are parsed so the maximum can be found numerically; a non-numeric
                // dnm_donem value throws FormatException.
                yearListCDB.Add(Convert.ToInt32(readerCDB[0].ToString()));
            }
            // The reader above is left open, and closing and reopening the connection discards it
            // so the next command can run on the same connection.
            this.connectionCompare.Close();
            this.connectionCompare.Open();
            cmdCDB = new MySqlCommand("SET FOREIGN_KEY_CHECKS=0; SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA='winlocal_compare'", this.connectionCompare);
            DownloadsForm.OnWindowThread(progBar, () => progBar.Value = 0);

            cmdCDB.CommandText = "SET FOREIGN_KEY_CHECKS=0; SHOW TABLES IN winlocal_compare";
            readerCDB = cmdCDB.ExecuteReader();
            string tableName = string.Empty;
            // Max throws InvalidOperationException when the compare tbdonem table is empty.
            var comparableMax = yearListCDB.Max();
            List<string> tableList = new List<string>();
            while (readerCDB.Read())
            {
                tableList.Add(readerCDB[0].ToString());
            }
            DownloadsForm.OnWindowThread(progBar, () => progBar.Maximum = tableList.Count);

            cmdCDB.Dispose();
            this.connectionCompare.Close();

            // Example with compare years 2022 and 2023 (max 2023) and winlocal_100100 years 2021
            // and 2022. tbfis2023 contains the max, so it is diffed against both tbfis2021 and
            // tbfis2022. tbfis2022 contains a non-max year and is skipped. tbcari contains no
            // year, so it is diffed against itself once, and the break keeps it from being
            // repeated for each year.
            foreach (var compareTable in tableList)
            {
                DownloadsForm.OnWindowThread(progBar, () => progBar.Value++);
                foreach (var compareYear in yearListCDB)
                {
                    if (compareTable.Contains(compareYear.ToString()))
                    {
                        if (compareYear == comparableMax)
                        {
                            foreach (var year100100 in yearListBDB)
                            {
                                // Replace removes every occurrence of the year text in the name,
                                // not only a trailing suffix.
                                tableName = compareTable.Replace(compareYear.ToString(), "") + year100100;
                                ApplyDatabaseChanges(CompareTables(tableName, compareTable), comparableMax, tableName);
                                this.baseLabel.Text = string.Format("Karşılaştırılan tablo \"{0}\"...", tableName);
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }
                    else if (!yearListCDB.Exists(year => compareTable.Contains(year.ToString())))
                    {
                        tableName = compareTable;
                        ApplyDatabaseChanges(CompareTables(tableName, compareTable), comparableMax, tableName);
                        this.baseLabel.Text = string.Format("Karşılaştırılan tablo \"{0}\"...", tableName);
                        System.Threading.Thread.Sleep(1000);
                        break;
                    }
                }

            }

            return true;

        }

        /// <summary>
        /// Only builds the command text; ApplyDatabaseChanges runs it. With --difftype=sql,
        /// mysqldiff prints SQL statements. By default those statements would make the first
        /// (winlocal_100100) table match the second (winlocal_compare) one.
        /// </summary>
        public string CompareTables(string compare100100, string compareT)
        {
            return string.Format("mysqldiff --server1=root:DB_PASSWORD@localhost --character-set=utf8 --difftype=sql --force --skip-table-options winlocal_100100.{0}:winlocal_compare.{1}", compare100100, compareT);
        }

        /// <summary>
        /// Returns true only when a statement ran without an exception. It returns false when the
        /// tables are identical or when an error is caught and logged. compareMax matters only when
        /// the target table is missing.
        /// </summary>
        public bool ApplyDatabaseChanges(string changesSQL, int compareMax, string tableName)
        {
            Process process = new Process();
            ProcessStartInfo si = new ProcessStartInfo();
            si.FileName = "cmd.exe";
            si.RedirectStandardInput = true;
            si.RedirectStandardOutput = true;
            si.UseShellExecute = false; //run in background
            si.CreateNoWindow = true;
            process.StartInfo = si;
            process.Start(); //Start command line

            // Disposing the writer closes stdin, ending the cmd session after the two commands so
            // ReadToEnd below can return.
            using (StreamWriter sw = process.StandardInput)
            {
                sw.WriteLine(string.Format("cd {0}BeldelixServer//MySQL//bin", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)))); //In order for the source code of the mysql tool to run, you need to open its own directory in the command line first.
                sw.WriteLine(changesSQL); //Sent mysqldiff sql with table annotations
            }
            // The output also contains cmd's echo of the typed commands, which the trimming below
            // removes.
            string data = process.StandardOutput.ReadToEnd(); // Read everything written to conmand line
            process.WaitForExit(); // After writing wait until the process finish

            if (data.Contains("# Success. All objects are the same."))
                return false;
            //Data triming
            data = data.Split(new string[] { changesSQL }, StringSplitOptions.RemoveEmptyEntries)[1]; //Removes content written to the mysqldiff command to gwt purely db changes
            // Drops the last line, which holds the prompt cmd prints before exiting; output with
            // no newline makes LastIndexOf return -1 and Remove throw.
            data = data.Remove(data.LastIndexOf(Environment.NewLine)); //Remove last new line

            //Check the index is written correctly, if not remove the lines
            if (tableName == "tbcari" || tableName == "tburun")
            {
                // In Multiline mode '.' stops at line ends, so each match covers one line
                // containing a whitespace-delimited INDEX, up to the last comma on that line; the
                // match is deleted but its line break stays.
                var indexLines = Regex.Matches(data, ".*\\sINDEX\\s.*,", RegexOptions.Multiline);
                foreach (Match item in indexLines)
                {
                    data = data.Replace(item.Value, "");
                }
            }

            if (connection100100.State != ConnectionState.Open) connection100100.Open();
            // This branch handles the case where mysqldiff reports the winlocal_100100 table as
            // missing. The table is then created from the compare schema's definition instead of
            // altered.
            if (data.Contains("does not exist."))
            {
                MySqlConnection tempConn = new MySqlConnection(connectionStringCompare);
                if (tempConn.State != ConnectionState.Open) tempConn.Open();

                // Keeps the text after the schema prefix and removes the missing-table phrase; the
                // next Replace strips the failure summary so that, ideally, only the table name is
                // left.
                data = data.Split(new string[] { "winlocal_100100." }, StringSplitOptions.RemoveEmptyEntries)[1].Replace("does not exist.", ""); //removes "winlocal_comparison" part and "does not exist."

                data = data.Replace(" \r\n# Compare failed. One or more differences found.\r\n", "");

                var updatedTableName = data;

                //control of table names
                var lastFourL = data.Substring(data.Length - 4, 4);
                if (int.TryParse(lastFourL, out int year))
                {
                    if (year > compareMax)
                    {
                        updatedTableName = data.Replace(year.ToString(), compareMax.ToString());
                    }
                }
                try
                {
                    MySqlCommand cmd = new MySqlCommand(string.Format("SET FOREIGN_KEY_CHECKS=0; SHOW CREATE TABLE {0}", updatedTableName), tempConn);
                    MySqlDataReader reader = cmd.ExecuteReader();
                    reader.Read();

                    //use sql create query in order bto create exitent new table
                    MySqlCommand cmd2 = new MySqlCommand(reader["Create Table"].ToString().Replace(updatedTableName, data), this.connection100100);
                    cmd2.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    // The error is logged with the table name, tempConn is closed in finally, and
                    // execution reaches the final return false.
                    MySQLLOGWriter(ex.Message, data);
                }
                finally
                {
                    tempConn.Close();
                }

            }
            else
            {
                //use sql create query in order bto create exitent new table
                try
                {
                    this.connection100100.Close();
                    this.connection100100.Open();
                    // The whole diff output runs as one multi-statement command after disabling
                    // foreign key checks for the session.
                    MySqlCommand cmd2 = new MySqlCommand(string.Format("SET FOREIGN_KEY_CHECKS=0; {0}", data), this.connection100100);
                    cmd2.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    MySQLLOGWriter(ex.Message, data);
                }
            }

            return false;
        }

        /// <summary>
        /// Splits the script on every ';', so a semicolon inside a quoted value also splits a
        /// statement. Returns true once the loop completes, even if single statements failed, and
        /// false only when reading the file or the year list throws.
        /// </summary>
        public bool EntryAndProgDBUpdate(string filePath)
        {
            try
            {
                string script = File.ReadAllText(filePath, Encoding.UTF8);
                string[] entryAndProgDB = script.Split(';');
                if (connection100100.State != ConnectionState.Open) connection100100.Open();

                List<string> yearListBDB = new List<string>();
                //first, read year data from 100100 db
                MySqlConnection tempConn = new MySqlConnection(connectionString100100);
                // A separate connection reads the year list so connection100100 is left free for
                // the script statements.
                tempConn.Open();
                MySqlCommand cmdDDB = new MySqlCommand("SET FOREIGN_KEY_CHECKS=0; SELECT dnm_donem FROM `tbdonem`", tempConn);

                MySqlCommand cmd = new MySqlCommand();
                MySqlDataReader readerDDB = cmdDDB.ExecuteReader();
                while (readerDDB.Read())
                {
                    yearListBDB.Add(readerDDB[0].ToString());
                }
                tempConn.Close();
                //try to execute syntax, if it got error, write in log guile
                foreach (string singleQuery in entryAndProgDB)
                {
                    try
                    {
                        // Replaces "@@" with each year in turn, so with years 2022 and 2023 a
                        // statement on tbfis@@ runs against tbfis2022 and then tbfis2023. An error
                        // on one year leaves the inner loop, so the remaining years for that
                        // statement are skipped.
                        if (singleQuery.Contains("@@"))
                        {
                            foreach (var year in yearListBDB)
                            {
                                if (connection100100.State != ConnectionState.Open) connection100100.Open();
                                cmd.Connection = this.connection100100;
                                cmd.CommandText = "SET FOREIGN_KEY_CHECKS=0; " + singleQuery.Replace("@@", year);
                                cmd.ExecuteNonQuery();
                            }

                        }
                        else
                        {
                            if (connection100100.State != ConnectionState.Open) connection100100.Open();
                            cmd.Connection = this.connection100100;
                            cmd.CommandText = "SET FOREIGN_KEY_CHECKS=0; " + singleQuery;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        MySQLLOGWriter(ex.Message, singleQuery);
                        continue; //if an error occur, write it an continue
                    }
                    finally
                    {
                        // connection100100 is closed after every statement, and the State checks
                        // above reopen it for the next one.
                        this.connection100100.Close();
                        tempConn.Close();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MySQLLOGWriter(ex.Message, string.Empty);
            }

            return false;

        }

        /// <summary>
        /// Appends to a file named by the current date in year-day-month order under the server
        /// folder on the profile's drive root; FileMode.Append creates it if missing. Entries end
        /// with the time and no trailing newline, so the next message continues on the same line.
        /// </summary>
        public void MySQLLOGWriter(string exMessage, string exQuery)
        {
            var basePathStr = string.Format("{0}{1}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixServer");
            FileStream wFStream = new FileStream((basePathStr + "\\" + String.Format("{0}_mysqlCompare.log", DateTime.Now.ToString("yyyy-dd-M"))), FileMode.Append);
            StreamWriter sWriter = new StreamWriter(wFStream);
            sWriter.Write(string.Format("{0}{1}{2}{3}{4}", exMessage, Environment.NewLine, exQuery, Environment.NewLine, DateTime.Now.ToShortTimeString()));
            sWriter.Close();
        }
    }
}
