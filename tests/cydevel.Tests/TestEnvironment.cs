using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cydevel.Tests
{
    /// <summary>
    /// Puts the schema and the test data into the database through work_with_oledb, lays the
    /// templates and an empty reports folder next to the running executable (here the test host),
    /// where the report classes look for them, and reads what they write and show.
    /// </summary>
    static class TestEnvironment
    {
        static readonly string here = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string app_dir = Path.GetDirectoryName(Application.ExecutablePath);
        static readonly string reports = Path.Combine(app_dir, "reports");
        static readonly string opened = Path.Combine(here, "opened.txt");

        static TestEnvironment()
        {
            // Stands in for the desktop's opener: notes the file that the program asks to open.
            string opener = Path.Combine(here, "opener");
            Directory.CreateDirectory(opener);
            File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\nprintf '%s' \"$1\" > '" + opened + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(opener, "xdg-open")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", opener + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public static void Reset()
        {
            new work_with_oledb().ExecSQL_nonquery(File.ReadAllText(Path.Combine(here, "schema.sql")));
            Insert(File.ReadAllText(Path.Combine(here, "seed.sql")).Split(';').Where(s => s.Contains("INSERT")).ToArray());
            Directory.CreateDirectory(Path.Combine(app_dir, "templates"));
            foreach (string template in Directory.GetFiles(Path.Combine(here, "templates")))
                File.Copy(template, Path.Combine(app_dir, "templates", Path.GetFileName(template)), true);
            if (Directory.Exists(reports))
                Directory.Delete(reports, true);
            Directory.CreateDirectory(reports);
            File.Delete(opened);
        }

        /// <summary>Runs each INSERT with the table's identity insert on, as the program's data access does.</summary>
        public static void Insert(params string[] inserts)
        {
            work_with_oledb db = new work_with_oledb();
            foreach (string insert in inserts)
            {
                string table = Regex.Match(insert, @"INSERT INTO (\w+)").Groups[1].Value;
                db.ExecSQL_identity_insert(insert, "SET IDENTITY_INSERT " + table + " ON", "SET IDENTITY_INSERT " + table + " OFF");
            }
        }

        /// <summary>A district with no sub-district, and in it a building with no sub-district and an account of the first method.</summary>
        public static void AddDistrictWithoutSubDistrict()
        {
            Insert("INSERT INTO M_MO (M_MOID, NAME) VALUES (3, 'Невинномысск')",
                   "INSERT INTO O_MKD (O_MKDID, M_MOID, M_ADMID, M_ULICA_TYPEID, ULICA_NAME, DOM_NUMBER, DOM_SQUARE, MKD_LIC_NUMBER, COD_BARS) VALUES (9, 3, NULL, 1, 'Гагарина', '9', 90.00, 109, 1009)",
                   "INSERT INTO O_SPECACCOUNT (O_SPECACCOUNTID, O_MKDID, M_SPOSOB_REMONTID, M_SPECACCOUNT_OWNERID, PERIOD_BEGIN) VALUES (11, 9, 1, 1, '01.01.2020')");
        }

        public static string[] ReportFiles()
        {
            return Directory.GetFiles(reports).Select(Path.GetFileName).ToArray();
        }

        /// <summary>The first sheet of the one report written and opened since Reset.</summary>
        public static ISheet Report(string prefix)
        {
            string name = Assert.Single(ReportFiles());
            Assert.StartsWith(prefix, name);
            WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
            Assert.Equal(Path.Combine(reports, name), File.ReadAllText(opened));
            using (FileStream file = File.OpenRead(Path.Combine(reports, name)))
                return new HSSFWorkbook(file).GetSheetAt(0);
        }

        /// <summary>The given cells of a row: text, a number or null.</summary>
        public static object[] Row(ISheet sheet, int row, params int[] columns)
        {
            IRow r = sheet.GetRow(row);
            return columns.Select(c => r?.GetCell(c)).Select(cell => cell == null ? null
                : cell.CellType == CellType.Numeric ? (object)cell.NumericCellValue : cell.StringCellValue).ToArray();
        }

        /// <summary>The given cells of each row below the header (row 3) of a report.</summary>
        public static List<object[]> Rows(ISheet sheet, params int[] columns)
        {
            return Enumerable.Range(4, sheet.LastRowNum - 3).Select(r => Row(sheet, r, columns)).ToList();
        }

        public static bool IsBold(ISheet sheet, int row)
        {
            return sheet.GetRow(row).GetCell(0).CellStyle.GetFont(sheet.Workbook).IsBold;
        }

        /// <summary>Runs the action and closes each message box it shows; gives "caption: text" of each.</summary>
        public static List<string> MessageBoxes(Action action)
        {
            List<string> shown = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    shown.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return shown;
        }

        /// <summary>Runs the message loop until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(sw.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
