/*
 * Runs the CsvToDb load step end to end through Program.Main against a live PostgreSQL table, then
 * reads the table back. Each test first calls Prepare, which rebuilds work_plan and writes the SQL
 * files and a Settings.ini into a fresh WorkFolder. The test then writes CSV files and sometimes
 * seed rows before running Main. Sql and Rows open their own short connections, so seeding and
 * checking happen apart from the program's connection and see only committed rows.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using TelviVia.BatchApp;
using Xunit;

namespace TelviVia.Tests
{
    /// <summary>
    /// The CsvToDb step through the batch program, on the PostgreSQL server that test.sh starts.
    /// </summary>
    public class CsvToDbTests
    {
        /// <summary>
        /// Read once from the environment. Sql and Rows use this server, and so does the [Db]
        /// section of every Settings.ini unless a test passes its own connection string.
        /// </summary>
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("TELVIVIA_TEST_PG");

        /// <summary>
        /// Opens a new connection for each call and reads no results, so one string may hold
        /// several statements separated by semicolons, as Prepare's DROP and CREATE do.
        /// </summary>
        private static void Sql(string sql)
        {
            using (var con = new NpgsqlConnection(ConnectionString))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand(sql, con)) cmd.ExecuteNonQuery();
            }
        }

        private static List<string> Rows()
        {
            var rows = new List<string>();
            using (var con = new NpgsqlConnection(ConnectionString))
            {
                con.Open();
                // Each row becomes "line_id MM-DD item qty", e.g. "1 12-01 apple 3". Sorting by
                // line_id, then the month-day text, then item gives the expected arrays a fixed
                // order.
                using (var cmd = new NpgsqlCommand("SELECT line_id, to_char(work_date, 'MM-DD'), item, qty FROM work_plan ORDER BY 1, 2, 3", con))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) rows.Add($"{reader.GetInt32(0)} {reader.GetString(1)} {reader.GetString(2)} {reader.GetInt32(3)}");
                }
            }
            return rows;
        }

        /// <summary>A fresh table, the SQL files, and a Settings.ini whose [Load] section has these extra lines.</summary>
        private static WorkFolder Prepare(string loadSettings, string connectionString = null)
        {
            var work = new WorkFolder();
            // Recreating the table means no rows survive from an earlier test. All five SQL files
            // are always written, and each test chooses among them by the names it lists in
            // loadSettings.
            Sql("DROP TABLE IF EXISTS work_plan; CREATE TABLE work_plan (line_id integer, work_date date, item text, qty integer)");
            work.Write("sql/InsertWorkPlan.sql", "INSERT INTO work_plan (line_id, work_date, item, qty) VALUES (CAST(@line_id AS integer), CAST(@work_date AS date), @item, CAST(@qty AS integer))");
            work.Write("sql/DupCheckWorkPlan.sql", "SELECT COUNT(*) FROM work_plan WHERE line_id = CAST(@line_id AS integer) AND work_date = CAST(@work_date AS date) AND item = @item");
            work.Write("sql/DeleteFromStart.sql", "DELETE FROM work_plan WHERE work_date >= @START_DATE");
            work.Write("sql/DeleteBeforeInsertWeOrder.sql", "DELETE FROM work_plan WHERE line_id = @LINE_ID AND work_date >= @START_DATE");
            work.Write("sql/CopyWorkPlan.sql", "COPY work_plan (line_id, work_date, item, qty) FROM STDIN WITH (FORMAT csv, HEADER true)");
            // Entry 010 points the run at the [Load] section. The doubled braces leave a literal
            // {[Db]ConnectionString} reference for the program to resolve. loadSettings comes
            // last, so the Bulk test's CsvEncoding=shift_jis follows the utf8 line, and that test
            // expects the later value to apply.
            work.WriteIni($@"[Category]
Title=CSV取込
010=CsvToDb(Load)
[Db]
ConnectionString={connectionString ?? ConnectionString}
[Load]
DbProviderName=Npgsql
ConnectionString={{[Db]ConnectionString}}
SqlFolderPath=.\sql
CsvFolderPath=.\csv
CsvEncoding=utf8
{loadSettings}");
            return work;
        }

        [Fact]
        public void RowByRowSkipsDuplicatesAfterDeletingFromTheStartDate()
        {
            using (var work = Prepare(@"CsvFileNamePatterns=plan*.csv
InsertSqlFiles=InsertWorkPlan
DupCheckSqlFiles=DupCheckWorkPlan
DeleteBeforeInsertSqlFiles=DeleteFromStart
InsertProcessingMode=RowByRow"))
            {
                // DeleteFromStart with the 2026-12-01 argument removes 'gone' (12-02) and keeps
                // 'old' (11-30).
                Sql("INSERT INTO work_plan VALUES (1, '2026-11-30', 'old', 1), (1, '2026-12-02', 'gone', 1)");
                // The duplicate check finds 'old' in the table, so its qty stays 1. The second
                // quoted "pear, green" row (qty 5) is skipped because the first was inserted
                // earlier in the same run. other.csv does not match plan*.csv, so row 9 never
                // appears.
                work.Write("csv/plan1.csv", "line_id,work_date,item,qty\n1,2026-11-30,old,9\n1,2026-12-01,apple,3\n2,2026-12-03,\"pear, green\",4\n2,2026-12-03,\"pear, green\",5\n");
                work.Write("csv/other.csv", "line_id,work_date,item,qty\n9,2026-12-09,skip,9\n");

                Assert.Equal(0, Program.Main(new[] { "Category", "/2026/12/01" }));
                Assert.Equal(new[] { "1 11-30 old 1", "1 12-01 apple 3", "2 12-03 pear, green 4" }, Rows());
            }
        }

        [Fact]
        public void WeOrderDeletesEachLineFromItsEarliestCsvDate()
        {
            using (var work = Prepare(@"CsvFileNamePatterns=*.csv
InsertSqlFiles=InsertWorkPlan
DupCheckSqlFiles=
DeleteBeforeInsertSqlFiles=DeleteBeforeInsertWeOrder"))
            {
                Sql(@"INSERT INTO work_plan VALUES (1, '2026-12-01', 'a', 1), (1, '2026-12-05', 'b', 1), (1, '2026-12-10', 'c', 1),
                      (2, '2026-12-01', 'd', 1), (2, '2026-12-08', 'e', 1), (3, '2026-12-01', 'f', 1)");
                work.Write("csv/we.csv", "line_id,work_date,item,qty\n1,2026-12-07,x,2\n1,2026-12-05,y,2\n2,2026-12-09,z,2\n");

                Assert.Equal(0, Program.Main(new[] { "Category" }));
                Assert.Equal(new[] { "1 12-01 a 1", "1 12-05 y 2", "1 12-07 x 2", "2 12-01 d 1", "2 12-08 e 1", "2 12-09 z 2", "3 12-01 f 1" }, Rows());
            }
        }

        [Fact]
        public void BulkModeCopiesEveryFile()
        {
            using (var work = Prepare(@"CsvFileNamePatterns=*.csv
InsertSqlFiles=
DupCheckSqlFiles=
DeleteBeforeInsertSqlFiles=
InsertProcessingMode=Bulk
SqlNameInsertBulk=CopyWorkPlan
CsvEncoding=shift_jis"))
            {
                // a.csv is in Shift_JIS and b.csv is plain ASCII, so both decode under shift_jis.
                // COPY's csv format must keep b's quoted "c, d" as one field.
                work.Write("csv/a.csv", "line_id,work_date,item,qty\n1,2026-12-01,ボルト,1\n2,2026-12-02,表示ナット（小）,2\n", WorkFolder.ShiftJis);
                work.Write("csv/b.csv", "line_id,work_date,item,qty\n3,2026-12-03,\"c, d\",3\n");

                Assert.Equal(0, Program.Main(new[] { "Category" }));
                Assert.Equal(new[] { "1 12-01 ボルト 1", "2 12-02 表示ナット（小） 2", "3 12-03 c, d 3" }, Rows());
            }
        }

        [Fact]
        public void SettingErrorsGiveTheirCodes()
        {
            // Only the INI points at port 1 with a 3-second timeout, so Main's connection fails
            // and it returns -4. Prepare itself still uses the real server.
            using (Prepare("CsvFileNamePatterns=*.csv\nInsertSqlFiles=InsertWorkPlan", "Host=localhost;Port=1;Database=x;Username=x;Timeout=3"))
            {
                Assert.Equal(-4, Program.Main(new[] { "Category" }));
            }
            // Two patterns and two insert files but only one DupCheckSqlFiles entry: the
            // mismatched list lengths give -8.
            using (Prepare("CsvFileNamePatterns=a*.csv,b*.csv\nInsertSqlFiles=InsertWorkPlan,InsertWorkPlan\nDupCheckSqlFiles=DupCheckWorkPlan"))
            {
                Assert.Equal(-8, Program.Main(new[] { "Category" }));
            }
        }

        [Fact]
        public void FailingLaterFileRollsBackEarlierFiles()
        {
            // Each "=," value gives two empty entries, matching the two patterns.
            using (var work = Prepare(@"CsvFileNamePatterns=a*.csv,b*.csv
InsertSqlFiles=InsertWorkPlan,InsertWorkPlan
DupCheckSqlFiles=,
DeleteBeforeInsertSqlFiles=,"))
            {
                work.Write("csv/a.csv", "line_id,work_date,item,qty\n1,2026-12-01,a,1\n");
                work.Write("csv/b.csv", "line_id,work_date,item,qty\n2,2026-12-02,b,not-a-number\n");

                // b.csv's qty cannot be cast to integer, so Main returns -10. The empty table
                // shows that a.csv's row, loaded first, was not kept.
                Assert.Equal(-10, Program.Main(new[] { "Category" }));
                Assert.Empty(Rows());
            }
        }
    }
}
