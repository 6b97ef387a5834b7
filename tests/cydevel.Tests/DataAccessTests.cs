/*
 * Tests work_with_oledb against the database the tests are configured for. It covers an insert
 * wrapped in identity-insert statements, updates through ExecSQL_nonquery and
 * ExecSQL_nonquery_static, and a single text value fetched by query. It also covers a query read
 * into a DataTable, a database error that reaches the caller as SqlException and the message box,
 * a failed report run, and ConvertMyDate. Message boxes and report files are read back through the
 * TestEnvironment helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;
using static cydevel.Tests.TestEnvironment;

namespace cydevel.Tests
{
    public class DataAccessTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so Reset runs before each one and every test
        /// starts from the same rows.
        /// </summary>
        public DataAccessTests() { Reset(); }

        [Fact]
        public void Query_non_query_scalar_and_identity_insert_work_on_the_configured_database()
        {
            work_with_oledb db = new work_with_oledb();
            db.ExecSQL_identity_insert("INSERT INTO M_MO (M_MOID, NAME) VALUES (3, 'Невинномысск')",
                                       "SET IDENTITY_INSERT M_MO ON", "SET IDENTITY_INSERT M_MO OFF");
            db.ExecSQL_nonquery("UPDATE M_MO SET NAME = NAME + ' (город)' WHERE M_MOID = 3");
            new work_with_oledb().ExecSQL_nonquery_static("UPDATE M_MO SET NAME = NAME + ' (край)' WHERE M_MOID = 2");

            Assert.Equal("Невинномысск (город)", db.ExecSQL_nonquery_parameter("select NAME from M_MO where M_MOID = 3"));
            // A query that finds no row gives empty text, not null.
            Assert.Equal("", db.ExecSQL_nonquery_parameter("select NAME from M_MO where M_MOID = 0"));
            DataTable dt = db.ExecSQL_query("select M_MOID, NAME from M_MO order by M_MOID");
            // Index 1 and 2 rely on the ORDER BY and on the rows Reset restores; row 2 carries the
            // change made through the second, separate instance.
            Assert.Equal(new object[] { 2, "Ставрополь (край)" }, dt.Rows[1].ItemArray);
            Assert.Equal(new object[] { 3, "Невинномысск (город)" }, dt.Rows[2].ItemArray);
        }

        [Fact]
        public void Errors_reach_the_caller_and_the_error_box()
        {
            work_with_oledb db = new work_with_oledb();
            SqlException ex = Assert.Throws<SqlException>(() => db.ExecSQL_query("select * from NO_SUCH_TABLE"));
            // The table name is expected in lower case, as the database reports it.
            Assert.Contains("no_such_table", ex.Message);

            List<string> boxes = MessageBoxes(() => db.show_err_exception(ex));
            Assert.Equal(new[] { "Ошибка: " + ex.Message }, boxes);
        }

        [Fact]
        public void A_failed_report_query_shows_the_error_and_writes_no_report()
        {
            // Dropping O_MONEY makes the money report's query fail before any file is written.
            new work_with_oledb().ExecSQL_nonquery("DROP TABLE O_MONEY");

            List<string> boxes = MessageBoxes(() => Program.Main(new[] { "money", "8", "11", "2023", "2", "2024" }));

            Assert.Contains("o_money", Assert.Single(boxes));
            Assert.Empty(ReportFiles());
        }

        [Fact]
        public void ConvertMyDate_turns_iso_text_into_russian_dates_and_anything_else_into_empty_text()
        {
            work_with_oledb db = new work_with_oledb();
            Assert.Equal("21.08.2013", db.ConvertMyDate("2013-08-21"));
            Assert.Equal("", db.ConvertMyDate(""));
            Assert.Equal("", db.ConvertMyDate(DBNull.Value));
            // Only ISO text converts: text already in dd.MM.yyyy form and a DateTime value both
            // give empty text.
            Assert.Equal("", db.ConvertMyDate("21.08.2013"));
            Assert.Equal("", db.ConvertMyDate(new DateTime(2013, 8, 21)));
        }
    }
}
