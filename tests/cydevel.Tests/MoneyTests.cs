/*
 * Tests the money report for one building, run as money, building id, first month and year, last
 * month and year. Accounts overlapping the period are listed newest first, each with its months
 * newest first and an Итого row, then a blank row and the grand ИТОГО; amounts are text with a
 * decimal comma. The grand row adds up the accounts: 240 and 200 give 440, and 390 and 207 in the
 * last column give 597.
 */
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using Xunit;
using static cydevel.Tests.TestEnvironment;

namespace cydevel.Tests
{
    public class MoneyTests
    {
        public MoneyTests() { Reset(); }

        static readonly int[] columns = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

        [Fact]
        public void Money_report_lists_each_account_by_month_with_balances_and_the_total()
        {
            Program.Main(new[] { "money", "8", "11", "2023", "2", "2024" });

            ISheet sheet = Report("f_money");
            Assert.Equal("108, Андроповский район, с. Курсавка, ул. Мира, д. 8", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("за период: ноябрь 2023 - февраль 2024", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal(new List<object[]>
            {
                new object[] { "(2/2) 01.01.2024 -  , Спецсчет , ТСЖ Мира 8 , специальный , 8.25" },
                new object[] { "февраль 2024", "120,00", "110,00", "100,00", "0,00", "10,00", "0,00", "40,00", "" },
                new object[] { "январь 2024", "120,00", "120,00", "100,00", "0,00", "0,00", "0,00", "20,00", "" },
                new object[] { "Итого", "240,00", "", "200,00", "0,00", "10,00", "0,00", "", "390,00" },
                new object[] { "(1/2) 01.01.2023 - 31.12.2023 , Региональный оператор , НО Фонд капремонта , стандартный , 7.50" },
                new object[] { "декабрь 2023", "100,00", "100,00", "90,00", "1,00", "20,00", "2,00", "18,00", "" },
                new object[] { "ноябрь 2023", "100,00", "100,00", "90,00", "1,00", "20,00", "2,00", "9,00", "" },
                new object[] { "Итого", "200,00", "", "180,00", "2,00", "40,00", "4,00", "", "207,00" },
                new object[] { },
                new object[] { "ИТОГО", "440,00", "", "380,00", "2,00", "50,00", "4,00", "", "597,00" },
            }, Enumerable.Range(4, 10).Select(r => Row(sheet, r, columns).TakeWhile(c => c != null).ToArray()));
            Assert.True(IsBold(sheet, 13));
        }

        [Fact]
        public void Only_accounts_overlapping_the_period_are_listed_and_none_gives_no_report()
        {
            // March to April 2024 meets only the account opened 01.01.2024, and its header then
            // goes out without the (2/2) part.
            Program.Main(new[] { "money", "8", "3", "2024", "4", "2024" });
            ISheet sheet = Report("f_money");
            Assert.Equal("01.01.2024 -  , Спецсчет , ТСЖ Мира 8 , специальный , 8.25", sheet.GetRow(4).GetCell(0).StringCellValue);
            Assert.Equal(new[] { "апрель 2024", "март 2024", "Итого", null, "ИТОГО" }, Enumerable.Range(5, 5).Select(r => Row(sheet, r, 0)[0]));

            Reset();
            // No account overlaps 2022, so no file is written.
            Program.Main(new[] { "money", "8", "1", "2022", "12", "2022" });
            Assert.Empty(ReportFiles());
        }

        [Fact]
        public void Without_a_settlement_the_address_names_the_sub_district_and_a_zero_balance_has_no_subtotal()
        {
            // Building 7 has no settlement, so the sub-district name appears twice in the address.
            Program.Main(new[] { "money", "7", "3", "2024", "3", "2024" });

            ISheet sheet = Report("f_money");
            Assert.Equal("107, Ставрополь, Ставрополь,  Мира, д. 7", sheet.GetRow(0).GetCell(0).StringCellValue);
            // Sheet row 6 is blank: with a zero balance the account gets no Итого, and cell 8 of
            // ИТОГО reads 0,00.
            Assert.Equal(new[] { "март 2024", null, "ИТОГО" }, Enumerable.Range(5, 3).Select(r => Row(sheet, r, 0)[0]));
            Assert.Equal("0,00", sheet.GetRow(7).GetCell(8).StringCellValue);
        }
    }
}
