/*
 * Builds an Excel report of monthly money movement on the special accounts of one building
 * (O_MKDID) over a range of months, filling an in-memory copy of the f_money.xls template with
 * NPOI and then opening the saved file. do_print first selects the accounts whose validity period
 * overlaps the range. For each account it writes a caption row, one row per O_MONEY month with a
 * running sum from CalcZ, and an optional subtotal row, and it keeps the per-account sums in
 * ReportItogoItem objects. A bold grand-total row adds those objects up before the workbook is
 * written to the reports folder. GetMKDName and GetPeriodString fill the two header rows, and
 * GetMonthName turns zero-based month indexes into month names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using System.IO;

using System.Data;
using System.Windows.Forms;
using System.Diagnostics;

namespace cydevel
{
    class print_money_print
    {
        /// <summary>
        /// Accumulator for one account's sums; fields start at zero and are only added to with +=,
        /// so do_print creates a fresh instance for every account.
        /// </summary>
        private class ReportItogoItem
        {
            public decimal НачисленоПлан = 0;
            public decimal Поступило = 0;
            public decimal Корректировка_поступл = 0;
            public decimal Израсходовано = 0;
            public decimal Корректировка_расхода = 0;
            /// <summary>
            /// Unlike the other fields, which do_print fills from the months inside the requested
            /// range only, Остаток is filled from every O_MONEY row of the account.
            /// </summary>
            public decimal Остаток = 0;
        }
       

        /// <summary>
        /// FROM_MONTH and TO_MONTH are zero-based (0 = January); the range is inclusive at both
        /// ends, and nothing is saved when the account query fails or finds no rows.
        /// </summary>
        public void do_print(int O_MKDID, int FROM_MONTH, int FROM_YEAR, int TO_MONTH, int TO_YEAR)
        {
            // The +1 turns the zero-based month into the one DateTime expects; a month outside
            // 0–11 makes this constructor throw.
            DateTime dt = new DateTime(FROM_YEAR, FROM_MONTH + 1, 1);

            // dt2 becomes the last day of the TO month: for TO_MONTH = 1, TO_YEAR = 2024 it goes
            // 2024-02-01, then 2024-03-01, then 2024-02-29.
            DateTime dt2 = new DateTime(TO_YEAR, TO_MONTH + 1, 1);
            dt2 = dt2.AddMonths(1);
            dt2 = dt2.AddDays(-1);

            // Selects the building's non-deleted accounts whose period overlaps [:FROM, :TO], with
            // an open PERIOD_END taken as 2100-01-01; the contribution join picks the row valid on
            // the server's current date, not on the report range, and the newest-first order is
            // what the caption numbering below relies on.
            string query = "select " +
                            "   REPLACE(CONVERT(varchar, sa.PERIOD_BEGIN, 104), '/', '.') "+ 
                            "   + ' - ' + case when sa.PERIOD_END is NULL " +
                            "     then ''" +
                            "     else REPLACE(CONVERT(varchar, sa.PERIOD_END, 104), '/', '.')" +
                            "   end as PERIOD, " +

                            "   sr.NAME as SPOSOB_REMONT," +

                            "   COALESCE(sop.SHORT_NAME, '') + ' ' + sao.NAME as OWNER_NAME," +

                            "   case when savz.TYPE_VZNOS = 0 then 'стандартный' else " +
                            "   case when savz.TYPE_VZNOS = 1 then 'специальный' " +
                            "   end end as TYPE_VZNOS_NAME," +

                            "   savz.MONTH_VZNOS_VALUE," +

                            "   sa.* " +
                            " from O_SPECACCOUNT sa " +
                            " left join M_SPOSOB_REMONT sr " +
                            "         on sr.M_SPOSOB_REMONTID = sa.M_SPOSOB_REMONTID " +
                            " left join M_SPECACCOUNT_OWNER sao " +
                            "         on sao.M_SPECACCOUNT_OWNERID = sa.M_SPECACCOUNT_OWNERID" +
                            "      left join M_SPECACCOUNT_OWNER_PROPERTY sop on sop.M_SPECACCOUNT_OWNER_PROPERTYID = sao.M_SPECACCOUNT_OWNER_PROPERTYID " +
                            " left join O_SPECACCOUNT_VZNOS savz on savz.O_SPECACCOUNTID=sa.O_SPECACCOUNTID " +
                            "                                   and GETDATE() BETWEEN savz.PERIOD_BEGIN AND COALESCE(savz.PERIOD_END, '2100-01-01') "+
                            " where sa.O_MKDID = 777 and sa.IS_DELETED IS NULL " +
                            " AND " +
                            "     (" +
                            "         (" +
                            "            sa.PERIOD_BEGIN BETWEEN ':FROM' AND ':TO' "+
                            "         )" +
                            "         OR" +
                            "         (" +
                            "            COALESCE(sa.PERIOD_END, '2100-01-01') BETWEEN ':FROM' AND ':TO' " +
                            "         )" +
                            "         OR" +
                            "         (" +
                            "            sa.PERIOD_BEGIN <= ':FROM' and ':TO' <= COALESCE(sa.PERIOD_END, '2100-01-01')   " +
                            "           )" +
                            "         OR" +
                            "         ( " +
                            "             ':FROM' <= sa.PERIOD_BEGIN  and COALESCE(sa.PERIOD_END, '2100-01-01') <= ':TO' " +
                            "         )" +
                            "    ) " +
                            " order by sa.PERIOD_BEGIN DESC ";

            // The literal 777 and the :FROM/:TO tokens are filled in by plain text replacement;
            // the dates are written with the current culture's short date pattern inside the
            // quotes already present in the query.
            query = query.Replace("777", O_MKDID.ToString());
            query = query.Replace(":FROM", dt.ToShortDateString());
            query = query.Replace(":TO", dt2.ToShortDateString());



            DataTable DT = null;
            try
            {
                DT = (new work_with_oledb()).ExecSQL_query(query);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка !");
                return;
            }

            // With no overlapping account the method returns quietly, before the template is
            // opened or any file is written.
            if (DT.Rows.Count == 0)
            {
                return;
            } 

            

            // True when more than one account is found; it turns on the "(k/n)" numbering in each
            // account caption.
            bool is_several_accounts = false;
            // Counts accounts processed so far; only used to build the "(k/n)" number.
            int row_counter = 0;
            if (DT.Rows.Count > 1) {
                is_several_accounts = true;
            }

            //чтение  шаблона    
            System.IO.FileStream _FS = null;
            try
            {
                // The template is looked up in a templates folder next to the executable and
                // opened read-only; the filled workbook goes to a new file, so the template itself
                // is not changed.
                _FS = new System.IO.FileStream(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\templates\f_money.xls", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            }
            catch(Exception ex1) {
                MessageBox.Show(ex1.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            HSSFWorkbook templateWorkbook = new HSSFWorkbook(_FS);
            ISheet sheet = templateWorkbook.GetSheet("Лист1");

            IFont FONT = templateWorkbook.CreateFont();
            FONT.FontHeightInPoints = 10; //размер в pt
            FONT.FontName = "Arial";


            // style1 (thin borders, centred, wrapped, Arial 10) is used for month rows and
            // per-account subtotal rows.
            ICellStyle style1 = templateWorkbook.CreateCellStyle();//Create new style
            style1.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            style1.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            style1.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            style1.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            style1.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;
            style1.WrapText = true;
            style1.SetFont(FONT);

            IFont font2 = templateWorkbook.CreateFont();
            font2.FontHeightInPoints = 10; //размер в pt
            font2.FontName = "Arial";
            font2.Boldweight = (short)FontBoldWeight.Bold;


            // style2 is style1 with a bold font and is used only for the final grand-total row.
            ICellStyle style2 = templateWorkbook.CreateCellStyle();//Create new style
            style2.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            style2.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            style2.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            style2.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            style2.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.WrapText = true;
            style2.SetFont(font2);



            // Rows 0 and 1 and their first cells are fetched, not created, so they must already
            // exist in the template.
            IRow row_0 = sheet.GetRow(0);
            row_0.GetCell(0).SetCellValue(GetMKDName(O_MKDID));

            IRow row_1 = sheet.GetRow(1);
            row_1.GetCell(0).SetCellValue(GetPeriodString(FROM_MONTH, FROM_YEAR, TO_MONTH, TO_YEAR)); 


            #region "Перенос данных в шаблон"

            // n_row_counter is incremented before every CreateRow, so the first caption lands on
            // zero-based row 4 and each written row takes the next index.
            int n_row_start = 3;


            int n_row_counter = 0;

            // Counts month rows written across all accounts; the grand-total block runs only when
            // it is above zero.
            int n_total_month = 0;

            //для расчета итого общего
            List<ReportItogoItem> reportItogo = new List<ReportItogoItem>(); 
            foreach (DataRow DR in DT.Rows)
            {
                string capt_row = string.Empty;

                row_counter++;
                if (is_several_accounts)
                {
                    // Rows arrive newest first, so with 3 accounts the first (newest) gets
                    // "(3/3)", then "(2/3)", and the oldest "(1/3)".
                    capt_row = capt_row + "(" + (DT.Rows.Count - row_counter + 1).ToString() + "/" + (DT.Rows.Count).ToString() + ") ";
                }
                capt_row = capt_row + (DR["PERIOD"].ToString());
                capt_row = capt_row + " , " + (DR["SPOSOB_REMONT"].ToString());
                capt_row = capt_row + " , " + (DR["OWNER_NAME"].ToString());
                capt_row = capt_row + " , " + (DR["TYPE_VZNOS_NAME"].ToString());
                // Decimal commas in the monthly contribution are shown as dots in the caption.
                capt_row = capt_row + " , " + (DR["MONTH_VZNOS_VALUE"].ToString().Replace(",", "."));


                // The id comes from sa.* in the account query; Int32.Parse throws if the value is
                // not numeric.
                Int32 _O_SPECACCOUNTID = Int32.Parse(DR["O_SPECACCOUNTID"].ToString());

                n_row_counter++;

                // The caption occupies column 0 only and gets no cell style.
                IRow row_descr = sheet.CreateRow(n_row_start + n_row_counter);
                row_descr.CreateCell(0).SetCellValue(capt_row);

                // Year-month keys match the SQL expression below: March 2023 (FROM_MONTH = 2)
                // gives 2023*1000 + 3 = 2023003; multiplying by 1000 keeps keys ordered by year,
                // then month, and BETWEEN makes both ends inclusive.
                int YEARFROM = FROM_YEAR * 1000 + (FROM_MONTH + 1);
                int YEARTO = TO_YEAR * 1000 + (TO_MONTH + 1);

                string query_money = " select *" +
                           " from O_MONEY m" +
                           " where m.O_SPECACCOUNTID = :O_SPECACCOUNTID" +
                               " and (m.ACTUAL_YEAR * 1000 + m.ACTUAL_MONTH) BETWEEN :ACTUALFROM and :ACTUALTO" + 
                           " order by m.ACTUAL_YEAR DESC, m.ACTUAL_MONTH DESC";
                query_money = query_money.Replace(":ACTUALFROM", YEARFROM.ToString());
                query_money = query_money.Replace(":ACTUALTO", YEARTO.ToString());
                query_money = query_money.Replace(":O_SPECACCOUNTID", _O_SPECACCOUNTID.ToString());

                // Same account but with no range filter; its rows feed only the all-time Остаток.
                string query_money_gen = " select *" +
                          " from O_MONEY m" +
                          " where m.O_SPECACCOUNTID = :O_SPECACCOUNTID" + 
                          " order by m.ACTUAL_YEAR DESC, m.ACTUAL_MONTH DESC";
                query_money_gen = query_money_gen.Replace(":O_SPECACCOUNTID", _O_SPECACCOUNTID.ToString());

                DataTable DT_REP1 = null;
                DataTable DT_REP2 = null;
                // A failure in either query abandons the whole report, including rows already
                // built for earlier accounts, and nothing is saved.
                try
                {
                    DT_REP1 = (new work_with_oledb()).ExecSQL_query(query_money);
                    DT_REP2 = (new work_with_oledb()).ExecSQL_query(query_money_gen);
                }
                catch (Exception ex)
                {
                    (new work_with_oledb()).show_err_exception(ex);
                    return;
                }


                ReportItogoItem reportItogoOneOwner = new ReportItogoItem();
                ReportItogoItem reportItogoOneOwnerZar = new ReportItogoItem();
                foreach (DataRow DR_MON in DT_REP2.Rows)
                {
                    //подбор всех поступлений и расходов
                    reportItogoOneOwnerZar.Поступило += decimal.Parse(DR_MON["FACT_POSTUPL"].ToString());
                    // Each row needs numeric values in these four columns, since an empty or null
                    // value makes decimal.Parse throw; parsing uses the current culture.
                    reportItogoOneOwnerZar.Корректировка_поступл += decimal.Parse(DR_MON["DOHOD_CORRETION"].ToString());
                    reportItogoOneOwnerZar.Израсходовано += decimal.Parse(DR_MON["ISRASHOD"].ToString());
                    reportItogoOneOwnerZar.Корректировка_расхода += decimal.Parse(DR_MON["RASHOD_CORRETION"].ToString());
                }
                // All-time balance, e.g. received 1000 + income correction 50 − spent 300 −
                // spending correction 20 = 730.
                reportItogoOneOwner.Остаток += reportItogoOneOwnerZar.Поступило +
                                               reportItogoOneOwnerZar.Корректировка_поступл -
                                               reportItogoOneOwnerZar.Израсходовано -
                                               reportItogoOneOwnerZar.Корректировка_расхода; 


                // Decremented before CalcZ, so the first (newest) month gets index Count−1 and the
                // oldest gets 0.
                int row_counter_2 = DT_REP1.Rows.Count; 
                // Becomes true as soon as the account has at least one month row in the range; it
                // decides whether a subtotal row is written.
                bool break_other_rows = false;
                foreach (DataRow DR2 in DT_REP1.Rows)
                {
                    n_total_month++;
                    break_other_rows = true;
                    row_counter_2--;

                    // Running sum up to and including this month within the range, e.g. for rows
                    // Mar, Feb, Jan the Mar row gets index 2 and sums all three, the Jan row gets
                    // 0 and sums Jan only.
                    decimal _z = CalcZ(DT_REP1, row_counter_2);



                    n_row_counter++;
                    IRow row_info = sheet.CreateRow(n_row_start + n_row_counter);
                    // ACTUAL_MONTH is one-based in O_MONEY, so 1 is subtracted to get
                    // GetMonthName's index.
                    row_info.CreateCell(0).SetCellValue(GetMonthName(
                        Int32.Parse(DR2["ACTUAL_MONTH"].ToString()) - 1) + " " + 
                        DR2["ACTUAL_YEAR"].ToString()
                        );//месяц

                    // Values are written as strings via ToString, so these cells hold text rather
                    // than numbers.
                    row_info.CreateCell(1).SetCellValue(DR2["NACH_PO_PLANU"].ToString()); //начислено по плану!
                    row_info.CreateCell(2).SetCellValue(DR2["NACH_PO_FACTU"].ToString()); //начислено по факту
                    row_info.CreateCell(3).SetCellValue(DR2["FACT_POSTUPL"].ToString());
                    row_info.CreateCell(4).SetCellValue(DR2["DOHOD_CORRETION"].ToString());
                    row_info.CreateCell(5).SetCellValue(DR2["ISRASHOD"].ToString());
                    row_info.CreateCell(6).SetCellValue(DR2["RASHOD_CORRETION"].ToString());
                    row_info.CreateCell(7).SetCellValue(_z.ToString());
                    row_info.CreateCell(8).SetCellValue(""); //резерв

                    // Cells[i] indexes the row's cell list in creation order, which matches
                    // columns 0–8 only because they were created in that order above.
                    row_info.Cells[0].CellStyle = style1;
                    row_info.Cells[1].CellStyle = style1;
                    row_info.Cells[2].CellStyle = style1;
                    row_info.Cells[3].CellStyle = style1;
                    row_info.Cells[4].CellStyle = style1;
                    row_info.Cells[5].CellStyle = style1;
                    row_info.Cells[6].CellStyle = style1;
                    row_info.Cells[7].CellStyle = style1;
                    row_info.Cells[8].CellStyle = style1;

                    //summ
                    reportItogoOneOwner.Поступило += decimal.Parse(DR2["FACT_POSTUPL"].ToString());
                    reportItogoOneOwner.НачисленоПлан += decimal.Parse(DR2["NACH_PO_PLANU"].ToString());
                    reportItogoOneOwner.Корректировка_расхода += decimal.Parse(DR2["RASHOD_CORRETION"].ToString());
                    reportItogoOneOwner.Корректировка_поступл += decimal.Parse(DR2["DOHOD_CORRETION"].ToString());
                    reportItogoOneOwner.Израсходовано += decimal.Parse(DR2["ISRASHOD"].ToString());
                }

                // Added even when no subtotal row is written below, so the grand total covers
                // every account.
                reportItogo.Add(reportItogoOneOwner);

                
                // The subtotal row is left out when the all-time balance is exactly zero, even if
                // month rows were written.
                if (reportItogoOneOwner.Остаток == 0)
                {
                    break_other_rows = false;
                }


                if (break_other_rows)
                {
                    n_row_counter++;
                    IRow row_info = sheet.CreateRow(n_row_start + n_row_counter);
                    row_info.CreateCell(0).SetCellValue("Итого");//месяц

                    // Columns 1 and 3–6 carry range sums while column 8 carries the all-time
                    // balance; columns 2 and 7 stay blank.
                    row_info.CreateCell(1).SetCellValue(reportItogoOneOwner.НачисленоПлан.ToString()); //начислено по плану!
                    row_info.CreateCell(2).SetCellValue(""); //итого начислено! - not used
                    row_info.CreateCell(3).SetCellValue(reportItogoOneOwner.Поступило.ToString());
                    row_info.CreateCell(4).SetCellValue(reportItogoOneOwner.Корректировка_поступл.ToString());
                    row_info.CreateCell(5).SetCellValue(reportItogoOneOwner.Израсходовано.ToString());
                    row_info.CreateCell(6).SetCellValue(reportItogoOneOwner.Корректировка_расхода.ToString());
                    row_info.CreateCell(7).SetCellValue(""); //итого сальдо! - not used
                    row_info.CreateCell(8).SetCellValue(reportItogoOneOwner.Остаток.ToString());

                    row_info.Cells[0].CellStyle = style1;
                    row_info.Cells[1].CellStyle = style1;
                    row_info.Cells[2].CellStyle = style1;
                    row_info.Cells[3].CellStyle = style1;
                    row_info.Cells[4].CellStyle = style1;
                    row_info.Cells[5].CellStyle = style1;
                    row_info.Cells[6].CellStyle = style1;
                    row_info.Cells[7].CellStyle = style1;
                    row_info.Cells[8].CellStyle = style1;
                }

            }

            #region "total for all months"
            // The grand total appears only if at least one account had a month row in the range.
            if (n_total_month > 0)
            {
                string query_money_total = "select *" +
                    " from O_MONEY m" +
                    " where m.O_SPECACCOUNTID in " + 
                    "(select O_SPECACCOUNTID from O_SPECACCOUNT WHERE O_MKDID = :O_MKDID )"+
                    " order by m.ACTUAL_YEAR DESC, m.ACTUAL_MONTH DESC";
                query_money_total = query_money_total.Replace(":O_MKDID", O_MKDID.ToString());

                DataTable _DT = null;
                try
                {
                    _DT = (new work_with_oledb()).ExecSQL_query(query_money_total);
                }
                catch (Exception ex)
                {
                    (new work_with_oledb()).show_err_exception(ex);
                    // Returning here skips the save step, so no file is produced even though all
                    // account rows were built.
                    return;
                }


                ReportItogoItem reportItogoOneOwner = new ReportItogoItem();
                ReportItogoItem reportItogoOneOwnerZar = new ReportItogoItem();
                foreach (DataRow DR2 in _DT.Rows)
                {
                    //подбор всех поступлений и расходов
                    reportItogoOneOwnerZar.Поступило += decimal.Parse(DR2["FACT_POSTUPL"].ToString());
                    reportItogoOneOwnerZar.Корректировка_поступл += decimal.Parse(DR2["DOHOD_CORRETION"].ToString());
                    reportItogoOneOwnerZar.Израсходовано += decimal.Parse(DR2["ISRASHOD"].ToString());
                    reportItogoOneOwnerZar.Корректировка_расхода += decimal.Parse(DR2["RASHOD_CORRETION"].ToString());
                }
                reportItogoOneOwnerZar.Остаток += reportItogoOneOwnerZar.Поступило +
                                               reportItogoOneOwnerZar.Корректировка_поступл -
                                               reportItogoOneOwnerZar.Израсходовано -
                                               reportItogoOneOwnerZar.Корректировка_расхода;

                // Adding 2 leaves one empty row between the last account block and the grand
                // total.
                n_row_counter += 2;
                IRow row_info = sheet.CreateRow(n_row_start + n_row_counter);
                row_info.CreateCell(0).SetCellValue("ИТОГО");//месяц

                // Each column is the sum of the matching field over all per-account items,
                // including accounts whose subtotal row was left out.
                row_info.CreateCell(1).SetCellValue(reportItogo.Sum(i => i.НачисленоПлан).ToString()); //начислено по плану!
                row_info.CreateCell(2).SetCellValue(""); //итого начислено! - not used
                row_info.CreateCell(3).SetCellValue(reportItogo.Sum(i => i.Поступило).ToString());
                row_info.CreateCell(4).SetCellValue(reportItogo.Sum(i => i.Корректировка_поступл).ToString());
                row_info.CreateCell(5).SetCellValue(reportItogo.Sum(i => i.Израсходовано).ToString());
                row_info.CreateCell(6).SetCellValue(reportItogo.Sum(i => i.Корректировка_расхода).ToString());
                row_info.CreateCell(7).SetCellValue(""); //итого сальдо! - not used
                row_info.CreateCell(8).SetCellValue(reportItogo.Sum(i => i.Остаток).ToString());

                row_info.Cells[0].CellStyle = style2;
                row_info.Cells[1].CellStyle = style2;
                row_info.Cells[2].CellStyle = style2;
                row_info.Cells[3].CellStyle = style2;
                row_info.Cells[4].CellStyle = style2;
                row_info.Cells[5].CellStyle = style2;
                row_info.Cells[6].CellStyle = style2;
                row_info.Cells[7].CellStyle = style2;
                row_info.Cells[8].CellStyle = style2;
            }
            #endregion

            #endregion


            #region "report save"

            // The name is built from the current time (":" replaced by "_") and date; with
            // FileMode.Create below, a second report saved under the same name overwrites the
            // first.
            string FileName = "f_money" +
                 DateTime.Now.ToShortTimeString().Replace(":", "_") +
                 "_____" +
                 DateTime.Now.ToShortDateString() +
                 ".xls";

            try
            {
                FileStream _FS2 = new System.IO.FileStream(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\reports\" + FileName, System.IO.FileMode.Create);
                templateWorkbook.Write(_FS2);
                _FS2.Close();

                // The path is quoted and its backslashes turned into forward slashes before being
                // handed to xdg-open.
                Process.Start("xdg-open", "\"" + (System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\reports\" + FileName).Replace('\\', '/') + "\"");
            }
            catch(Exception ex) {
                // Errors in writing the file or starting the viewer both end here with a message
                // box.
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            #endregion
        }

        /// <summary>
        /// Sums NACH_PO_PLANU − FACT_POSTUPL − DOHOD_CORRETION over the rows from the chosen month
        /// down to the oldest; with rows sorted newest first, row position p has n_counter =
        /// Count−1−p, so rows with n_counter ≤ _row_counter are the chosen one and all later
        /// (older) ones.
        /// </summary>
        private decimal CalcZ(DataTable dt, int _row_counter)
        {
            int n_counter = dt.Rows.Count;

            /*
             * Посчитать сальдо  на начало указанного месяца
             */
            decimal prev_row_result = 0.0m;

            foreach (DataRow DR in dt.Rows)
            {
                n_counter--;

                // Rows newer than the chosen month have a larger n_counter and are skipped.
                if (n_counter > _row_counter)
                {
                    //только вычисляем итоги для месяца, который выбран в _row_counter
                    continue;
                }
                
                decimal _NACH_PO_PLANU = decimal.Parse(DR["NACH_PO_PLANU"].ToString());
                decimal _FACT_POSTUPL = decimal.Parse(DR["FACT_POSTUPL"].ToString());
                decimal _DOHOD_CORRETION = decimal.Parse(DR["DOHOD_CORRETION"].ToString());


                // Only plan, receipts and income correction count here; the spending columns play
                // no part in this value.
                prev_row_result += _NACH_PO_PLANU - _FACT_POSTUPL - _DOHOD_CORRETION;
            }

            return prev_row_result;
        }

        /// <summary>
        /// Takes zero-based months like do_print, e.g. (0, 2023, 11, 2023) gives "за период: январь
        /// 2023 - декабрь 2023".
        /// </summary>
        string GetPeriodString(int FROM_MONTH, int FROM_YEAR, int TO_MONTH, int TO_YEAR)
        {
            return "за период: " + GetMonthName(FROM_MONTH) + " " + (FROM_YEAR).ToString() +
                " - " + GetMonthName(TO_MONTH) + " " + (TO_YEAR).ToString();            
        }
        string GetMonthName(int month)
        {
            //month = start with 0
            string[] MONTHNAMES = new string[] { "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь" };

            // An index outside 0–11 throws IndexOutOfRangeException.
            return MONTHNAMES[month];
        }
        /// <summary>
        /// Returns the building's header text, or an error text instead of it; no query error
        /// escapes to the caller.
        /// </summary>
        string GetMKDName(int id)
        {
            string query = "select " +
             "   mkd.MKD_LIC_NUMBER, " +
             "   mo.NAME as NAME1, " +
             "   adm.NAME as NAME2, " +
             "   np.NAME as NAME3, " +
             "   npt.NAME as NAME4, " +
             "   mkd.ULICA_NAME, " +
             "   ut.NAME as NAME5, " +
             "   mkd.DOM_NUMBER " +
             " from " +
             "   O_MKD mkd " + 

             " left join " +
             "   M_MO mo on mo.M_MOID = mkd.M_MOID " +
             " left join " +
             "   M_ADM adm on adm.M_ADMID = mkd.M_ADMID " +
             " left join " +
             "   M_NASPUNKT np on np.M_NASPUNKTID = mkd.M_NASPUNKTID " +
             " left join " +
             "    M_NASPUNKT_TYPE npt on np.M_NASPUNKT_TYPEID = npt.M_NASPUNKT_TYPEID" +
             " left join " +
             "   M_ULICA_TYPE ut on ut.M_ULICA_TYPEID = mkd.M_ULICA_TYPEID" +
             " where mkd.O_MKDID = :O_MKDID ";
            // The id is inserted by plain text replacement of :O_MKDID.
            query = query.Replace(":O_MKDID", id.ToString());

            DataTable DT = null;
            try
            {
                DT = (new work_with_oledb()).ExecSQL_query(query);
            }
            catch (Exception ex)
            {
                // On a query error the exception message itself becomes the header text.
                return ex.Message;
            }

            // Exactly one building row is expected; zero or several give the marker "#err 10" as
            // the header.
            if (DT.Rows.Count == 0 || DT.Rows.Count > 1)
            {
                return "#err 10";
            }

            
            // Null columns read as empty strings here; without a NAME3 value the header includes
            // NAME2 and leaves out NAME3 and NAME5, otherwise NAME2 is left out.
            if (DT.Rows[0]["NAME3"].ToString() == string.Empty)
            {
                return DT.Rows[0]["MKD_LIC_NUMBER"].ToString() + ", " +
                       DT.Rows[0]["NAME1"].ToString() + ", " +
                       DT.Rows[0]["NAME2"].ToString() + ", " +
                       DT.Rows[0]["NAME4"].ToString() + " " +
                       DT.Rows[0]["ULICA_NAME"].ToString() + ", д. " +
                       DT.Rows[0]["DOM_NUMBER"].ToString();
            }
            else
            {
                return DT.Rows[0]["MKD_LIC_NUMBER"].ToString() + ", " +
                       DT.Rows[0]["NAME1"].ToString() + ", " +
                       DT.Rows[0]["NAME4"].ToString() + " " +
                       DT.Rows[0]["NAME3"].ToString() + ", " +
                       DT.Rows[0]["NAME5"].ToString() + " " +
                       DT.Rows[0]["ULICA_NAME"].ToString() + ", д. " +
                       DT.Rows[0]["DOM_NUMBER"].ToString();
            } 

        }
   }
}
