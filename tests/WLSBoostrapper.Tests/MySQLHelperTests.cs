using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using WLSBoostrapper.Helper;
using Xunit;

namespace WLSBoostrapper.Tests
{
    public class MySQLHelperTests
    {
        static readonly string serverPath = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixServer");

        static List<string> Query(string sql)
        {
            List<string> rows = new List<string>();
            using (MySqlConnection connection = new MySqlConnection("SERVER=localhost;UID=root;PASSWORD=DB_PASSWORD;CHARSET=utf8;"))
            {
                connection.Open();
                using (MySqlDataReader reader = new MySqlCommand(sql, connection).ExecuteReader())
                    while (reader.Read()) rows.Add(reader[0].ToString());
            }
            return rows;
        }

        static string Columns(string table)
        {
            return string.Join(",", Query("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'winlocal_100100' AND TABLE_NAME = '" + table + "' ORDER BY ORDINAL_POSITION"));
        }

        static MySQLHelper NewHelper()
        {
            Directory.CreateDirectory(serverPath);
            Label label = new Label();
            return new MySQLHelper(ref label);
        }

        [Fact]
        public void DatabaseChangesControlBringsWinlocal100100ToTheComparedStructure()
        {
            Query("DROP DATABASE IF EXISTS winlocal_compare; CREATE DATABASE winlocal_compare;" +
                "CREATE TABLE winlocal_compare.tbdonem (dnm_donem int NOT NULL); INSERT INTO winlocal_compare.tbdonem VALUES (2024), (2025);" +
                "CREATE TABLE winlocal_compare.tbfistest2024 (id int NOT NULL);" +
                "CREATE TABLE winlocal_compare.tbfistest2025 (id int NOT NULL, tutar int);" +
                "CREATE TABLE winlocal_compare.tbtest_kolon (id int NOT NULL, ad varchar(20));" +
                "CREATE TABLE winlocal_compare.tbtest_esit (id int NOT NULL);" +
                "DROP TABLE IF EXISTS winlocal_100100.tbfistest2024, winlocal_100100.tbfistest2026, winlocal_100100.tbtest_kolon, winlocal_100100.tbtest_esit;" +
                "CREATE TABLE winlocal_100100.tbfistest2024 (id int NOT NULL, tutar int); INSERT INTO winlocal_100100.tbfistest2024 VALUES (1, 5);" +
                "CREATE TABLE winlocal_100100.tbtest_kolon (id int NOT NULL); CREATE TABLE winlocal_100100.tbtest_esit (id int NOT NULL);");
            MySQLHelper helper = NewHelper();
            typeof(MySQLHelper).GetField("progBar", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ProgressBar());

            helper.DatabaseChangesControl();

            //a year newer than the compared one gets its table from the compared year's table
            Assert.Equal("id,tutar", Columns("tbfistest2026"));
            //an older year's table is compared with the newest year's only, and keeps its data
            Assert.Equal(new List<string> { "5" }, Query("SELECT tutar FROM winlocal_100100.tbfistest2024"));
            Assert.Equal("id,ad", Columns("tbtest_kolon"));
            Assert.Equal("id", Columns("tbtest_esit"));
            Assert.False(helper.ApplyDatabaseChanges(helper.CompareTables("tbtest_esit", "tbtest_esit"), 2025, "tbtest_esit"));
        }

        [Fact]
        public void ApplyDatabaseChangesLeavesOutTheIndexLinesOfTbcari()
        {
            Query("DROP DATABASE IF EXISTS winlocal_compare; CREATE DATABASE winlocal_compare;" +
                "CREATE TABLE winlocal_compare.tbtest_cari (id int NOT NULL, ad varchar(20), KEY idx_ad (ad));" +
                "DROP TABLE IF EXISTS winlocal_100100.tbtest_cari; CREATE TABLE winlocal_100100.tbtest_cari (id int NOT NULL);");
            MySQLHelper helper = NewHelper();

            helper.ApplyDatabaseChanges(helper.CompareTables("tbtest_cari", "tbtest_cari"), 2025, "tbcari");

            Assert.Equal("id,ad", Columns("tbtest_cari"));
            Assert.Empty(Query("SHOW INDEX FROM winlocal_100100.tbtest_cari"));
        }

        [Fact]
        public void EntryAndProgDBUpdateRunsYearStatementsForEachYearAndLogsFailures()
        {
            Query("DROP TABLE IF EXISTS winlocal_100100.tbtest_gunluk; CREATE TABLE winlocal_100100.tbtest_gunluk (yil varchar(10));");
            MySQLHelper helper = NewHelper();
            foreach (string log in Directory.GetFiles(serverPath, "*_mysqlCompare.log")) File.Delete(log);
            string script = Path.GetTempFileName();
            File.WriteAllText(script, "INSERT INTO tbtest_gunluk (yil) VALUES ('@@');\nINSERT INTO tbtest_yok VALUES (1);\nINSERT INTO tbtest_gunluk (yil) VALUES ('son');\n");

            helper.EntryAndProgDBUpdate(script);

            List<string> expected = Query("SELECT dnm_donem FROM winlocal_100100.tbdonem");
            expected.Add("son");
            Assert.Equal(expected, Query("SELECT yil FROM winlocal_100100.tbtest_gunluk"));
            Assert.Contains("tbtest_yok", File.ReadAllText(Directory.GetFiles(serverPath, "*_mysqlCompare.log")[0]));
        }
    }
}
