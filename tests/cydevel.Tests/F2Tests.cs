/*
 * Tests the F2 report, run through Program.Main with the month, the year, a zero-row flag and the
 * chosen method ids, by reading the saved workbook by its file prefix and comparing the first six
 * columns of each row. The expected rows are districts, sub-districts and buildings, closed by a
 * total. The last column is received over charged in percent: 695 of 900 gives 77.22, and the
 * total 785 of 1080 gives 72.69. Reset runs before each test, so every run starts from the same
 * data.
 */
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using Xunit;
using static cydevel.Tests.TestEnvironment;

namespace cydevel.Tests
{
    public class F2Tests
    {
        public F2Tests() { Reset(); }

        /// <summary>
        /// Columns 0 to 5: the name, the building count as text, then four numbers.
        /// </summary>
        static readonly int[] columns = { 0, 1, 2, 3, 4, 5 };

        static readonly object[] Andropovsky = { "Андроповский район", "2", 300.5, 900.0, 695.0, 77.22 };
        static readonly object[] Kursavka = { "Курсавка", "2", 300.5, 900.0, 695.0, 77.22 };
        static readonly object[] Soluno = { "Солуно-Дмитриевское", "0", 0.0, 0.0, 0.0, 0.0 };
        static readonly object[] Stavropol = { "Ставрополь", "1", 150.0, 180.0, 90.0, 50.0 };
        static readonly object[] Total = { "Итого", "3", 450.5, 1080.0, 785.0, 72.69 };

        [Fact]
        public void F2_writes_district_subtotals_sub_districts_and_total()
        {
            Program.Main(new[] { "f2", "3", "2024", "0", "1", "2" });

            ISheet sheet = Report("f2__");
            Assert.Equal("Региональный оператор,Спецсчет", sheet.GetRow(1).GetCell(0).StringCellValue);
            // Month 3 gives the date after its last day, 01.04.2024.
            Assert.Equal("на дату : 01.04.2024", sheet.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal(new List<object[]> { Andropovsky, Kursavka, Soluno, Stavropol, Total }, Rows(sheet, columns));
            // Sheet rows 4 to 8 hold the five expected rows: districts and the total are bold,
            // sub-districts are not.
            Assert.Equal(new[] { true, false, false, true, true }, Enumerable.Range(4, 5).Select(r => IsBold(sheet, r)));
        }

        [Fact]
        public void F2_detail_lists_the_buildings_under_each_row()
        {
            Program.Main(new[] { "f2_detail", "3", "2024", "0", "1", "2" });

            ISheet sheet = Report("f2__detail_");
            List<object[]> rows = Rows(sheet, columns);
            Assert.Equal(8, rows.Count);
            Assert.Equal(Andropovsky, rows[0]);
            Assert.Equal(Kursavka, rows[1]);
            // The two buildings of Курсавка are sorted by address first, so the test does not rely
            // on their order in the sheet.
            Assert.Equal(new[] { new object[] { "Курсавка", "101, Курсавка с., ул. Ленина, 1", 100.5, 300.0, 245.0, 81.67 },
                                 new object[] { "Курсавка", "102, Курсавка с., ул. Ленина, 2", 200.0, 600.0, 450.0, 75.0 } },
                         rows.Skip(2).Take(2).OrderBy(r => (string)r[1]));
            Assert.Equal(Soluno, rows[4]);
            Assert.Equal(Stavropol, rows[5]);
            // Building 106 has an empty settlement, which leaves a blank between the commas.
            Assert.Equal(new object[] { "Ставрополь", "106,  , ул. Мира, 6", 150.0, 180.0, 90.0, 50.0 }, rows[6]);
            Assert.Equal(Total, rows[7]);
            // Sheet row 5 is the sub-district Курсавка, written in italics.
            Assert.True(sheet.GetRow(5).GetCell(0).CellStyle.GetFont(sheet.Workbook).IsItalic);
        }

        [Fact]
        public void Zero_row_control_drops_rows_with_nothing_charged_or_received()
        {
            // Flag 1 drops Солуно-Дмитриевское, which has zeros everywhere, and leaves the total
            // as it was.
            Program.Main(new[] { "f2", "3", "2024", "1", "1", "2" });
            Assert.Equal(new List<object[]> { Andropovsky, Kursavka, Stavropol, Total }, Rows(Report("f2__"), columns));

            Reset();
            Program.Main(new[] { "f2_detail", "3", "2024", "1", "1", "2" });
            Assert.DoesNotContain(Rows(Report("f2__detail_"), columns), r => (string)r[0] == "Солуно-Дмитриевское");
        }

        [Fact]
        public void Only_buildings_with_an_account_of_a_chosen_method_open_on_the_last_day_count_with_sums_up_to_the_month()
        {
            // February, the first method only: the account closed on 29.02.2024 still counts,
            // the building of the second method does not, and March money is left out.
            Program.Main(new[] { "f2", "2", "2024", "0", "1" });

            // The total is 305 received of 400 charged, giving 76.25; the count 3 is 2 in
            // Андроповский район plus 1 in Ставрополь.
            Assert.Equal(new List<object[]>
            {
                new object[] { "Андроповский район", "2", 600.5, 280.0, 245.0, 87.5 },
                new object[] { "Курсавка", "1", 100.5, 200.0, 165.0, 82.5 },
                new object[] { "Солуно-Дмитриевское", "1", 500.0, 80.0, 80.0, 100.0 },
                new object[] { "Ставрополь", "1", 150.0, 120.0, 60.0, 50.0 },
                new object[] { "Итого", "3", 750.5, 400.0, 305.0, 76.25 },
            }, Rows(Report("f2__"), columns));
        }

        [Fact]
        public void A_district_with_no_sub_district_is_listed_with_nothing_in_it()
        {
            // Невинномысск shows no buildings and zeros, and the total still equals the March one,
            // so it adds nothing.
            object[] Nevinnomyssk = { "Невинномысск", "0", 0.0, 0.0, 0.0, 0.0 };
            foreach (string report in new[] { "f2", "f2_detail" })
            {
                Reset();
                AddDistrictWithoutSubDistrict();
                Program.Main(new[] { report, "3", "2024", "0", "1", "2" });

                List<object[]> rows = Rows(Report(report == "f2" ? "f2__" : "f2__detail_"), columns);
                Assert.Contains(Nevinnomyssk, rows);
                Assert.Equal(Total, rows.Last());
            }
        }

        [Fact]
        public void No_method_gives_the_warning_and_no_report()
        {
            // Four arguments leave no method id, so the run stops at the warning.
            List<string> boxes = MessageBoxes(() => Program.Main(new[] { "f2", "3", "2024", "0" }));

            Assert.Equal(new[] { "Ф-2: Не выбран способ формирования ФКР !" }, boxes);
            Assert.Empty(ReportFiles());
        }
    }
}
