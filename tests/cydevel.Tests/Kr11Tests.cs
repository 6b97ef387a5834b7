/*
 * Tests the KP 1.1 report in two ways: through RepairFundForm, whose controls are found by name
 * and clicked as a user would, and through kp11_print.do_print directly. Each test checks the
 * saved sheet, its name and a chosen set of columns. do_print takes a zero-based month index, so 1
 * with 2024 gives the sheet "февраль 2024" and 2 gives March.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using Xunit;
using static cydevel.Tests.TestEnvironment;

namespace cydevel.Tests
{
    public class Kr11Tests
    {
        public Kr11Tests() { Reset(); }

        /// <summary>
        /// Row number, region, then columns 3 to 5 and 15 to 17; the building checks drop the first
        /// two.
        /// </summary>
        static readonly int[] columns = { 0, 1, 3, 4, 5, 15, 16, 17 };

        /// <summary>The dialog as the program starts it, shown until its methods are listed.</summary>
        static RepairFundForm OpenDialog(out CheckedListBox methods)
        {
            RepairFundForm form = new RepairFundForm();
            form.Show();
            form.Activate();
            CheckedListBox list = (CheckedListBox)form.Controls["checkedListBox1"];
            // The list is filled after the form is shown, so the test waits for MyItem entries
            // before reading it.
            WaitFor(() => list.Items.Count > 0 && list.Items[0] is MyItem);
            methods = list;
            return form;
        }

        [Fact]
        public void Dialog_lists_the_methods_and_prints_one_row_per_building()
        {
            RepairFundForm form = OpenDialog(out CheckedListBox methods);
            ComboBox month = (ComboBox)form.Controls["comboBox1"], year = (ComboBox)form.Controls["comboBox2"];
            CheckBox all = (CheckBox)form.Controls["checkBox2"];

            Assert.Equal(new[] { "Региональный оператор", "Спецсчет" }, methods.Items.Cast<object>().Select(i => i.ToString()));
            Assert.Equal(2, methods.CheckedItems.Count);
            // The month box is zero-based and starts on the current month; the year box starts on
            // the current year.
            Assert.Equal(DateTime.Now.Month - 1, month.SelectedIndex);
            Assert.Equal(DateTime.Now.Year.ToString(), year.SelectedItem);
            // checkBox2 checks or clears every method at once.
            all.Checked = false;
            Assert.Empty(methods.CheckedItems);
            all.Checked = true;
            Assert.Equal(2, methods.CheckedItems.Count);

            // Index 2 is March, which names the sheet "март 2024".
            month.SelectedIndex = 2;
            year.SelectedItem = "2024";
            ((Button)form.Controls["button1"]).PerformClick();

            // A successful print closes and disposes the dialog.
            Assert.True(form.IsDisposed);
            ISheet sheet = Report("кр1.1_");
            Assert.Equal("март 2024", sheet.SheetName);
            List<object[]> rows = Rows(sheet, columns);
            Assert.Equal(3, rows.Count);
            // Buildings are sorted by number, so their order in the sheet is not relied on.
            Assert.Equal(new[] { new object[] { "Андроповский район", 1001.0, "Курсавка с., ул. Ленина, 1", 1.0, "040702615", 245.0 },
                                 new object[] { "Андроповский район", 1002.0, "Курсавка с., ул. Ленина, 2", 2.0, "", 450.0 },
                                 new object[] { "Ставрополь", 1006.0, " , ул. Мира, 6", 1.0, "", 90.0 } },
                         rows.Select(r => r.Skip(2).ToArray()).OrderBy(r => (double)r[1]));
            // The numbering column still runs 1 to 3 in sheet order.
            Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r[0]));
            Assert.All(rows, r => Assert.Equal("Ставропольский край", r[1]));
        }

        [Fact]
        public void Listed_buildings_have_an_account_of_a_chosen_method_open_on_the_last_day_and_sum_up_to_the_month()
        {
            // February, the first method only: the account closed on 29.02.2024 is still open,
            // the building of the second method is left out, and March money is not summed.
            new kp11_print().do_print(1, 2024, new List<MyItem> { new MyItem("Региональный оператор", 1) });

            ISheet sheet = Report("кр1.1_");
            Assert.Equal("февраль 2024", sheet.SheetName);
            // These sums, 165, 80 and 60, match the received column of the February F2 test.
            Assert.Equal(new[] { new object[] { 1001.0, 165.0 }, new object[] { 1005.0, 80.0 }, new object[] { 1006.0, 60.0 } },
                         Rows(sheet, columns).Select(r => new[] { r[3], r[7] }).OrderBy(r => (double)r[0]));
        }

        [Fact]
        public void A_district_with_no_sub_district_lists_its_buildings_with_none()
        {
            AddDistrictWithoutSubDistrict();
            new kp11_print().do_print(2, 2024, new List<MyItem> { new MyItem("Региональный оператор", 1) });

            List<object[]> rows = Rows(Report("кр1.1_"), columns);
            Assert.Equal(new object[] { "Невинномысск", 1009.0, " , ул. Гагарина, 9" }, rows.Single(r => (double)r[3] == 1009.0).Skip(2).Take(3));
            // Three rows in all: 1009 sits among the first method's buildings open at the end of
            // March.
            Assert.Equal(3, rows.Count);
        }

        [Fact]
        public void Nothing_checked_gives_the_warning_and_no_report()
        {
            RepairFundForm form = OpenDialog(out _);
            ((CheckBox)form.Controls["checkBox2"]).Checked = false;

            List<string> boxes = MessageBoxes(() => ((Button)form.Controls["button1"]).PerformClick());

            // The warning names KP 1.1, and nothing is written.
            Assert.Equal(new[] { "KP 1.1: Не выбран способ формирования ФКР !" }, boxes);
            Assert.Empty(ReportFiles());
        }

        [Fact]
        public void Cancel_closes_the_dialog()
        {
            RepairFundForm form = OpenDialog(out _);
            ((Button)form.Controls["button2"]).PerformClick();
            Assert.True(form.IsDisposed);
            Assert.Empty(ReportFiles());
        }
    }
}
