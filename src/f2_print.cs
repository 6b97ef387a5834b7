/*
 * Builds a one-month summary spreadsheet of O_MKD counts, area, charged and received sums, and
 * receipt percentage for each district and sub-district. do_print first sets the month and
 * selection fields. It then loads the M_MO/M_ADM pairs and calls the four query helpers once per
 * sub-district. It adds a bold sum row per district and a closing total, and writes the rows into
 * the f2.xls template. The helpers read the month bounds and the chosen SPOSOB_REMONT items from
 * fields that do_print must set first. They report a database error back through the shared
 * _query_failed flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using System.Windows.Forms;

using System.IO;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using BorderStyle = NPOI.SS.UserModel.BorderStyle;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
namespace cydevel
{
    class f2_print
    {
        /// <summary>
        /// One-based month: do_print adds 1 to its argument. Together with _ACTUAL_YEAR it forms
        /// the :ACTUAL bound for the money queries.
        /// </summary>
        private int _ACTUAL_MONTH;
        private int _ACTUAL_YEAR;
        /// <summary>
        /// Each item's Value goes into the SQL IN list and its Name goes into the sheet heading.
        /// </summary>
        private List<MyItem> _SPOSOB_REMONT;
        /// <summary>
        /// When true, rows whose charged plus received sums come to zero are left out of the sheet.
        /// </summary>
        private bool _zero_row_control;
        /// <summary>
        /// Set by any query helper that hits an error. do_print checks it only after all four
        /// helpers have run for a sub-district.
        /// </summary>
        private bool _query_failed;
        private DateTime _firstMonthDay;
        /// <summary>
        /// Last day of the report month. The queries use it to decide whether an account is active.
        /// Plus one day, it is shown as the report date.
        /// </summary>
        private DateTime _lastMonthDay;

        /// <summary>
        /// The month argument counts from zero. The whole report is built in memory before the
        /// template is opened, so a failed query leaves no file behind.
        /// </summary>
        public void do_print(int ACTUAL_MONTH, int ACTUAL_YEAR, List<MyItem> SPOSOB_REMONT, bool zero_row_control)
        {

            // With nothing selected, the method stops before any query runs.
            if (SPOSOB_REMONT.Count == 0)
            {
                MessageBox.Show("Не выбран способ формирования ФКР !", "Ф-2", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }


            // Turns the month into a one-based value, so 0 becomes month 1. Arguments outside 0–11
            // make the DateTime constructor below throw.
            _ACTUAL_MONTH = ACTUAL_MONTH + 1;
            _ACTUAL_YEAR =  ACTUAL_YEAR;
            _SPOSOB_REMONT = SPOSOB_REMONT;
            _zero_row_control = zero_row_control;

            _firstMonthDay = new DateTime(_ACTUAL_YEAR, _ACTUAL_MONTH, 1);
            // Example: the first day of month 2 plus one month gives the first day of month 3, and
            // minus one day gives the last day of month 2 (the 28th or 29th).
            _lastMonthDay = _firstMonthDay.AddMonths(1).AddDays(-1);

            List<f2_report_entity> excel_rows = new List<f2_report_entity>();
            string cmd_text = string.Empty;
            DataTable dt = null; 
            
            /* запрос для районов и ЖЭУ */
            cmd_text = @" select      mo.M_MOID, mo.NAME as MONAME,    adm.M_ADMID, adm.M_MOID as ADMMOID,    adm.NAME as ADMNAME   from       M_MO mo     left join     M_ADM adm on adm.M_MOID = mo.M_MOID   order by mo.NAME, adm.name ";

            try
            {
                // Each result row is one district/sub-district pair. The ORDER BY on both names
                // fixes the order of rows in the sheet.
                dt = new work_with_oledb().ExecSQL_query(cmd_text);
            }
            catch (Exception ex)
            {
                new work_with_oledb().show_err_exception(ex);
                return;
            }

            List<f2_report_element> mo_adm_list = new List<f2_report_element>();

            foreach (DataRow r in dt.Rows)
            {
                f2_report_element _f2_report_item = new f2_report_element();
                _f2_report_item.M_MOID = int.Parse(r["M_MOID"].ToString());
                _f2_report_item.MONAME = r["MONAME"].ToString();
                // A district with no sub-district gives null ids; -1 matches no sub-district.
                _f2_report_item.M_ADMID = r.IsNull("M_ADMID") ? -1 : int.Parse(r["M_ADMID"].ToString());
                _f2_report_item.ADMMOID = r.IsNull("ADMMOID") ? -1 : int.Parse(r["ADMMOID"].ToString());
                // A null name becomes an empty string, because DBNull converts to String.Empty.
                _f2_report_item.ADMNAME = r["ADMNAME"].ToString();

                mo_adm_list.Add(_f2_report_item);
            }


            List<f2_report_element> report_rows = new List<f2_report_element>();
            // GroupBy keeps the order in which districts first appear, so each district is handled
            // once in the query's name order.
            var mo_grouped = mo_adm_list.GroupBy(r => r.M_MOID).Select(g => g.First());
            foreach (f2_report_element r_outer in mo_grouped)
            {
                List<f2_report_element> adm_rows = new List<f2_report_element>();
                // Rescans the whole list for each district and keeps the sub-district name order.
                foreach (f2_report_element r_inner in mo_adm_list.Where(_r => _r.M_MOID == r_outer.M_MOID))
                {
                    f2_report_element _f2_report_item = new f2_report_element();
                    _f2_report_item.M_MOID = r_inner.M_MOID;
                    _f2_report_item.MONAME = r_outer.MONAME;
                    _f2_report_item.M_ADMID = r_inner.M_ADMID;
                    _f2_report_item.ADMNAME = r_inner.ADMNAME;
                    // Each getter runs its own query per sub-district. On a query error it shows
                    // the error and returns -1, and no report is made.
                    _f2_report_item.Кол_во_МКД = GetMKDCount(_f2_report_item.M_MOID, _f2_report_item.M_ADMID);
                    _f2_report_item.Общая_площадь_помещений = GetSquare(_f2_report_item.M_MOID, _f2_report_item.M_ADMID);
                    _f2_report_item.Сумма_начисленных_взносов = GetVznos(_f2_report_item.M_MOID, _f2_report_item.M_ADMID);
                    _f2_report_item.Поступление = GetPostupl(_f2_report_item.M_MOID, _f2_report_item.M_ADMID);
                    if (_query_failed) return;
                    // The percentage stays 0 when nothing was charged, which avoids a division by
                    // zero. Example: charged 200.00 and received 150.00 give 75.00.
                    _f2_report_item.Процент = 0.0m;
                    if (_f2_report_item.Сумма_начисленных_взносов > 0.0m)
                    {
                        _f2_report_item.Процент = _f2_report_item.Поступление * 100 / _f2_report_item.Сумма_начисленных_взносов;
                    }
                    // Calculated marks rows that the grand total counts. Sub-district rows always
                    // count.
                    _f2_report_item.Calculated = true;
                    _f2_report_item.isBold = false;
                    adm_rows.Add(_f2_report_item);
                }

                // The district row sums its sub-districts. Its Calculated flag stays false so the
                // total does not count the same amounts twice.
                f2_report_element mo_sum = new f2_report_element();
                mo_sum.Кол_во_МКД = adm_rows.Sum(snr => snr.Кол_во_МКД);
                mo_sum.Общая_площадь_помещений = adm_rows.Sum(snr => snr.Общая_площадь_помещений);
                mo_sum.Сумма_начисленных_взносов = adm_rows.Sum(snr => snr.Сумма_начисленных_взносов);
                mo_sum.Поступление = adm_rows.Sum(snr => snr.Поступление);
                mo_sum.Процент = 0.0m;
                if (mo_sum.Сумма_начисленных_взносов > 0.0m)
                {
                    mo_sum.Процент = mo_sum.Поступление * 100 / mo_sum.Сумма_начисленных_взносов;
                }
                mo_sum.MONAME = r_outer.MONAME;
                mo_sum.isBold = true;
                // Added before its sub-district rows so that it heads them in the sheet.
                report_rows.Add(mo_sum);

                // A single sub-district with the district's own name is not shown. The district
                // row is then marked Calculated so the total still includes those amounts once. A
                // differently named single sub-district is listed under the district row.
                if (adm_rows.Count == 1)
                {
                    if (r_outer.MONAME != adm_rows[0].ADMNAME)
                    {
                        adm_rows[0].MONAME = adm_rows[0].ADMNAME;
                        report_rows.Add(adm_rows[0]);
                    }
                    else { report_rows.Last().Calculated = true; }
                }
                else
                {
                    foreach (f2_report_element dtr in adm_rows)
                    {
                        // The sheet's first column is filled from MONAME, so the sub-district name
                        // is copied there.
                        dtr.MONAME = dtr.ADMNAME;
                        report_rows.Add(dtr);
                    }
                }


            }
            f2_report_element itog = new f2_report_element();
            // Example: sub-districts with 3 and 4 rows give a district row of 7 that is not
            // Calculated. The total therefore gets 3 + 4 = 7 rather than 14.
            itog.Кол_во_МКД = report_rows.Where(i => i.Calculated).Sum(snr => snr.Кол_во_МКД);
            itog.Общая_площадь_помещений = report_rows.Where(i => i.Calculated).Sum(snr => snr.Общая_площадь_помещений);
            itog.Сумма_начисленных_взносов = report_rows.Where(i => i.Calculated).Sum(snr => snr.Сумма_начисленных_взносов);
            itog.Поступление = report_rows.Where(i => i.Calculated).Sum(snr => snr.Поступление);
            itog.Процент = 0.0m;
            if (itog.Сумма_начисленных_взносов > 0.0m)
            {
                itog.Процент = itog.Поступление * 100 / itog.Сумма_начисленных_взносов;
            }
            itog.MONAME = "Итого";
            itog.isBold = true;
            report_rows.Add(itog);

            // Amounts are turned into text with two decimals. The district rows and the total are
            // filtered by the same zero check as the sub-district rows.
            foreach (f2_report_element r in report_rows)
            {
                f2_report_entity _f2_report_entry = new f2_report_entity();
                _f2_report_entry.Район = r.MONAME;
                _f2_report_entry.Кол_во_МКД = r.Кол_во_МКД.ToString();
                _f2_report_entry.Общая_площадь_помещений = String.Format("{0:0.00}", r.Общая_площадь_помещений);
                _f2_report_entry.Сумма_начисленных_взносов = String.Format("{0:0.00}", r.Сумма_начисленных_взносов);
                _f2_report_entry.Поступление = String.Format("{0:0.00}", r.Поступление);
                _f2_report_entry.Процент = String.Format("{0:0.00}", r.Процент);
                _f2_report_entry.isBold = r.isBold;

                // The empty branch drops the row; only rows that pass the check reach the sheet.
                if ((_zero_row_control == true) && ((r.Сумма_начисленных_взносов + r.Поступление) == 0.0m))
                {
                }
                else excel_rows.Add(_f2_report_entry);
            }



            FileStream file = null;
            // The template is read from a templates folder beside the executable. If it cannot be
            // opened, the user sees the message and nothing is written.
            try { file = new FileStream(Path.GetDirectoryName(Application.ExecutablePath) + "\\templates\\f2.xls", FileMode.Open, FileAccess.Read); }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            IWorkbook workbook = new HSSFWorkbook(file);
            // The template must contain a sheet named "Лист1"; the rows are written into it.
            ISheet _sheet = workbook.GetSheet("Лист1");

            // The two cell styles differ only in font weight. Bold marks the district sums and the
            // total.
            IFont fontNormal = workbook.CreateFont();
            fontNormal.FontHeightInPoints = 10;
            fontNormal.FontName = "Calibri";

            ICellStyle stylebase = workbook.CreateCellStyle();

            stylebase.BorderBottom = BorderStyle.Thin;
            stylebase.BorderRight = BorderStyle.Thin;
            stylebase.BorderLeft = BorderStyle.Thin;
            stylebase.BorderTop = BorderStyle.Thin;
            stylebase.Alignment = HorizontalAlignment.Center;
            stylebase.VerticalAlignment = VerticalAlignment.Center;
            stylebase.WrapText = true;
            stylebase.SetFont(fontNormal);

            IFont fontBold = workbook.CreateFont();
            fontBold.FontHeightInPoints = 10;
            fontBold.FontName = "Calibri";
            fontBold.Boldweight = (short)FontBoldWeight.Bold;

            ICellStyle styleBold = workbook.CreateCellStyle();
            styleBold.BorderBottom = BorderStyle.Thin;
            styleBold.BorderRight = BorderStyle.Thin;
            styleBold.BorderLeft = BorderStyle.Thin;
            styleBold.BorderTop = BorderStyle.Thin;
            styleBold.Alignment = HorizontalAlignment.Center;
            styleBold.VerticalAlignment = VerticalAlignment.Center;
            styleBold.WrapText = true;
            styleBold.SetFont(fontBold);


            // Zero-based row 2 is the sheet's third row. The day after the last month day is the
            // first day of the next month.
            IRow rowDate = _sheet.CreateRow(2);
            rowDate.CreateCell(0).SetCellValue("на дату : " + _lastMonthDay.AddDays(1).ToShortDateString());

            // Row 1 lists the names of the selected items.
            IRow rowSPOSOB_REMONT_Names_string = _sheet.CreateRow(1);
            rowSPOSOB_REMONT_Names_string.CreateCell(0).SetCellValue(GetSPOSOB_REMONT_Names_string4Report());

            int rn = 0;
            // rn is increased before use, so the first data row goes to zero-based index 4, below
            // the header rows.
            int headerRowsOffset = 3;

            foreach (f2_report_entity r in excel_rows)
            {
                rn++;
                IRow dataRow = _sheet.CreateRow(headerRowsOffset + rn);
                dataRow.CreateCell(0).SetCellValue(r.Район);
                // The count is written as a text cell. The other columns are parsed back into
                // numbers, and since the same culture formats and parses them, the two-decimal
                // rounding carries over.
                dataRow.CreateCell(1).SetCellValue(r.Кол_во_МКД);
                dataRow.CreateCell(2).SetCellValue(Double.Parse(r.Общая_площадь_помещений));
                dataRow.CreateCell(3).SetCellValue(Double.Parse(r.Сумма_начисленных_взносов));
                dataRow.CreateCell(4).SetCellValue(Double.Parse(r.Поступление));
                dataRow.CreateCell(5).SetCellValue(Double.Parse(r.Процент));

                dataRow.GetCell(0).CellStyle = (r.isBold == true) ? styleBold : stylebase;
                dataRow.GetCell(1).CellStyle = (r.isBold == true) ? styleBold : stylebase;
                dataRow.GetCell(2).CellStyle = (r.isBold == true) ? styleBold : stylebase;
                dataRow.GetCell(3).CellStyle = (r.isBold == true) ? styleBold : stylebase;
                dataRow.GetCell(4).CellStyle = (r.isBold == true) ? styleBold : stylebase;
                dataRow.GetCell(5).CellStyle = (r.isBold == true) ? styleBold : stylebase;
            }

            // Colons in the time are replaced, for example 14:05 becomes 14_05. The date part is
            // used in the current culture's short format.
            string fn = "f2__" + DateTime.Now.ToShortTimeString().Replace(":", "_") + "_____" + DateTime.Now.ToShortDateString() + ".xls";

            try
            {
                FileStream file2 = new FileStream(Path.GetDirectoryName(Application.ExecutablePath) + "\\reports\\" + fn, FileMode.Create);
                workbook.Write(file2);
                file2.Close();
                // After saving, the path is quoted, its backslashes become forward slashes, and it
                // is passed to xdg-open to show the file.
                System.Diagnostics.Process.Start("xdg-open", "\"" + (Path.GetDirectoryName(Application.ExecutablePath) + "\\reports\\" + fn).Replace('\\', '/') + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        /// <summary>
        /// Joins the names of items whose Value is not -1, separated by commas. Cutting the last
        /// character removes the trailing comma. Example: items A and B give "A,B".
        /// </summary>
        private string GetSPOSOB_REMONT_Names_string4Report()
        {
            string ret_val = string.Empty;
            foreach (MyItem mi in _SPOSOB_REMONT)
            {
                if (mi.Value == -1) continue;

                ret_val += mi.Name;
                ret_val += ",";
            }
            ret_val = ret_val.Substring(0, ret_val.Length - 1);

            return ret_val;
        }
        /// <summary>
        /// Builds an SQL IN list from every item's Value and closes it with -1 so no trailing comma
        /// is left. Example: values 3 and 5 give "(3,5,-1)".
        /// </summary>
        private string GetSPOSOB_REMONT_string4Query()
        {
            string ret_val = string.Empty;
            ret_val += "(";
            foreach (MyItem mi in _SPOSOB_REMONT)
            {
                ret_val += mi.Value.ToString();
                ret_val += ",";
            }
            ret_val += "-1";
            ret_val += ")";
            return ret_val;
        }
        /// <summary>
        /// Counts O_MKD rows in the given district and sub-district that have a license number from
        /// 1 to 99999 and a positive COD_BARS. The NOT NULL test on the left-joined account keeps
        /// only rows with an account of a chosen kind that is active on the last month day.
        /// </summary>
        private int GetMKDCount(int M_MOID, int M_ADMID)
        {
            string cmd_text =
    @"select
    COUNT(*) as cc
  from O_MKD m left join O_SPECACCOUNT sa on sa.O_MKDID = m.O_MKDID
      and convert(datetime, ':SADATE') BETWEEN sa.PERIOD_BEGIN and COALESCE(sa.PERIOD_END, '2100-01-01')
      and sa.M_SPOSOB_REMONTID in :SPOSOB_REMONT
  where M_MOID = :M_MOID and M_ADMID = :M_ADMID and COALESCE(m.MKD_LIC_NUMBER,0) between 1 and 99999 and COALESCE(m.COD_BARS,0) > 0 
  and sa.O_SPECACCOUNTID is NOT NULL
        ";
            cmd_text = cmd_text.Replace(":M_MOID", M_MOID.ToString());
            cmd_text = cmd_text.Replace(":M_ADMID", M_ADMID.ToString());
            cmd_text = cmd_text.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            // The date is written as year-day-month with a two-digit day and an unpadded month.
            // Example: the 30th of month 9 gives the year followed by -30-9.
            cmd_text = cmd_text.Replace(@":SADATE", @":YEAR-:DAY-:MONTH".Replace(":YEAR", _lastMonthDay.Year.ToString()).Replace(":DAY", _lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", _lastMonthDay.Month.ToString()));

            DataTable dt = null;


            try
            {
                dt = new work_with_oledb().ExecSQL_query(cmd_text);
            }
            catch (Exception ex)
            {
                new work_with_oledb().show_err_exception(ex);
                _query_failed = true;
                return -1;
            }

            // The count is read from the single cc column of the first row.
            return int.Parse(dt.Rows[0]["cc"].ToString());
        }
        /// <summary>
        /// Sums area under the same account conditions as the count. Here the license number needs
        /// only to be below 100000, so rows with a null license number drop out through the
        /// comparison.
        /// </summary>
        private decimal GetSquare(int M_MOID, int M_ADMID)
        {
            string cmd_text =
    @"select
    COALESCE(SUM(COALESCE(DOM_SQUARE, 0,0)), 0,0) as cc
  from O_MKD m left join O_SPECACCOUNT sa on sa.O_MKDID = m.O_MKDID
      and convert(datetime, ':SADATE') BETWEEN sa.PERIOD_BEGIN and COALESCE(sa.PERIOD_END, '2100-01-01')
      and sa.M_SPOSOB_REMONTID in :SPOSOB_REMONT
  where M_MOID = :M_MOID and M_ADMID = :M_ADMID 
  and m.MKD_LIC_NUMBER < 100000 
  and COALESCE(m.COD_BARS,0) > 0 
  and sa.O_SPECACCOUNTID is NOT NULL
        ";
            cmd_text = cmd_text.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            cmd_text = cmd_text.Replace(":M_MOID", M_MOID.ToString());
            cmd_text = cmd_text.Replace(":M_ADMID", M_ADMID.ToString());
            cmd_text = cmd_text.Replace(@":SADATE", @":YEAR-:DAY-:MONTH".Replace(":YEAR", _lastMonthDay.Year.ToString()).Replace(":DAY", _lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", _lastMonthDay.Month.ToString()));
            DataTable dt = null;


            try
            {
                dt = new work_with_oledb().ExecSQL_query(cmd_text);
            }
            catch (Exception ex)
            {
                new work_with_oledb().show_err_exception(ex);
                _query_failed = true;
                return -1;
            }
            // On error the method returns -1 and sets _query_failed, and do_print stops.
            return decimal.Parse(dt.Rows[0]["cc"].ToString());
        }

        /// <summary>
        /// Sums the planned charges per house, then over all houses, for the given district and
        /// sub-district. A house counts only if it has an account of a chosen, non-EXCLUDED kind
        /// active on the report date, and only money rows up to the report month are included.
        /// </summary>
        private decimal GetVznos(int M_MOID, int M_ADMID)
        {
            string cmd_text =
" SELECT    COALESCE(SUM(_money.NACH_PO_PLANU), 0.0) AS NACH_PO_PLANU  FROM (    SELECT     sum(_money.NACH_PO_PLANU) as NACH_PO_PLANU,     mkd3.O_MKDID   FROM O_MONEY _money   LEFT JOIN O_SPECACCOUNT sa3     ON sa3.O_SPECACCOUNTID = _money.O_SPECACCOUNTID   LEFT JOIN O_MKD mkd3     ON mkd3.O_MKDID = sa3.O_MKDID    LEFT JOIN   O_SPECACCOUNT sa2 on sa2.O_MKDID = mkd3.O_MKDID   INNER JOIN M_SPOSOB_REMONT spsb2     ON sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID     AND COALESCE(spsb2.EXCLUDED, 0) <> 1     AND spsb2.M_SPOSOB_REMONTID IN :SPOSOB_REMONT     and ':SADATE' between sa2.PERIOD_BEGIN and COALESCE(sa2.PERIOD_END, '2100-01-01')   WHERE mkd3.M_MOID = :M_MOID   AND mkd3.M_ADMID = :M_ADMID   AND mkd3.MKD_LIC_NUMBER < 100000 and mkd3.MKD_LIC_NUMBER < 100000  and COALESCE(mkd3.COD_BARS,0) > 0   AND (_money.ACTUAL_YEAR * 1000 + _money.ACTUAL_MONTH) <= :ACTUAL   GROUP BY mkd3.O_MKDID   ) _money ";


            cmd_text = cmd_text.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            cmd_text = cmd_text.Replace(":M_MOID", M_MOID.ToString());
            cmd_text = cmd_text.Replace(":M_ADMID", M_ADMID.ToString());
            cmd_text = cmd_text.Replace(@":SADATE", @":YEAR-:DAY-:MONTH".Replace(":YEAR", _lastMonthDay.Year.ToString()).Replace(":DAY", _lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", _lastMonthDay.Month.ToString()));

            // year*1000+month orders months correctly because the month stays below 1000. Example:
            // month 7 gives year*1000+7, which is greater than (year-1)*1000+12.
            cmd_text = cmd_text.Replace(":ACTUAL", (_ACTUAL_YEAR * 1000 + _ACTUAL_MONTH).ToString());

            DataTable dt = null;

            try
            {
                dt = new work_with_oledb().ExecSQL_query(cmd_text);
            }
            catch (Exception ex)
            {
                new work_with_oledb().show_err_exception(ex);
                _query_failed = true;
                return -1;
            }

            // The outer COALESCE turns an empty match into 0 instead of null.
            return decimal.Parse(dt.Rows[0]["NACH_PO_PLANU"].ToString());
        }



        /// <summary>
        /// Same shape as GetVznos, but it sums FACT_POSTUPL plus DOHOD_CORRETION, so corrections
        /// are counted as received money.
        /// </summary>
        private decimal GetPostupl(int M_MOID, int M_ADMID)
        {
            string cmd_text =
" SELECT       COALESCE(SUM(_money.FACT_POSTUPL), 0.0) AS FACT_POSTUPL    FROM (    SELECT      sum(_money.FACT_POSTUPL + _money.DOHOD_CORRETION) as FACT_POSTUPL,     mkd3.O_MKDID   FROM O_MONEY _money   LEFT JOIN O_SPECACCOUNT sa3     ON sa3.O_SPECACCOUNTID = _money.O_SPECACCOUNTID   LEFT JOIN O_MKD mkd3     ON mkd3.O_MKDID = sa3.O_MKDID    LEFT JOIN   O_SPECACCOUNT sa2 on sa2.O_MKDID = mkd3.O_MKDID   INNER JOIN M_SPOSOB_REMONT spsb2     ON sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID     AND COALESCE(spsb2.EXCLUDED, 0) <> 1     AND spsb2.M_SPOSOB_REMONTID IN :SPOSOB_REMONT     and ':SADATE' between sa2.PERIOD_BEGIN and COALESCE(sa2.PERIOD_END, '2100-01-01')   WHERE mkd3.M_MOID = :M_MOID   AND mkd3.M_ADMID = :M_ADMID   AND mkd3.MKD_LIC_NUMBER < 100000  and mkd3.MKD_LIC_NUMBER < 100000  and COALESCE(mkd3.COD_BARS,0) > 0  AND (_money.ACTUAL_YEAR * 1000 + _money.ACTUAL_MONTH) <= :ACTUAL   GROUP BY mkd3.O_MKDID   ) _money ";


            cmd_text = cmd_text.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            cmd_text = cmd_text.Replace(":M_MOID", M_MOID.ToString());
            cmd_text = cmd_text.Replace(":M_ADMID", M_ADMID.ToString());
            cmd_text = cmd_text.Replace(@":SADATE", @":YEAR-:DAY-:MONTH".Replace(":YEAR", _lastMonthDay.Year.ToString()).Replace(":DAY", _lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", _lastMonthDay.Month.ToString()));
            cmd_text = cmd_text.Replace(":ACTUAL", (_ACTUAL_YEAR * 1000 + _ACTUAL_MONTH).ToString());

            DataTable dt = null;

            try
            {
                dt = new work_with_oledb().ExecSQL_query(cmd_text);
            }
            catch (Exception ex)
            {
                new work_with_oledb().show_err_exception(ex);
                _query_failed = true;
                return -1;
            }

            return decimal.Parse(dt.Rows[0]["FACT_POSTUPL"].ToString());

        }
    }



    #region "элемнт сущности f2_report_element"
    /// <summary>
    /// One numeric report row. The same type serves for sub-district rows, district sums and the
    /// total.
    /// </summary>
    class f2_report_element
    {
        public int M_MOID;
        public string MONAME;

        public int M_ADMID;
        public int ADMMOID;
        public string ADMNAME;

        public int Кол_во_МКД;
        public decimal Общая_площадь_помещений;
        public decimal Сумма_начисленных_взносов;
        public decimal Поступление;
        public decimal Процент;

        /// <summary>
        /// isBold marks district sums and the total. Calculated marks the rows that the grand total
        /// adds up.
        /// </summary>
        public bool isBold;
        public bool Calculated;
    }
    #endregion

    #region "сущность для выгрузки в Excel"
    //	Район	Количество
    //МКД, ед.	Общая площадь
    //помещений МКД, кв.м.	Сумма начисленных
    //взносов на кап.ремонт	Поступило средств	% поступления
    class f2_report_entity
    {
        /// <summary>
        /// Holds a row as text that has already been formatted with two decimals. The sheet writer
        /// parses the amount fields back into numbers.
        /// </summary>
        public string Район;
        public string Кол_во_МКД;
        public string Общая_площадь_помещений;
        public string Сумма_начисленных_взносов;
        public string Поступление;
        public string Процент;

        public bool isBold;
    }
    #endregion

}
