/*
 * Builds a detailed Excel report that totals, for each municipality and each of its districts, the
 * number of houses, the floor area, the charged amount and the received amount up to a chosen
 * month, and lists each qualifying house under its row. do_print drives the whole process. It
 * first stores the month, the year and the chosen SPOSOB_REMONT items in fields, then reads the
 * municipality–district list and calls the four Get helpers for each district. It then adds
 * subtotal and grand-total rows and runs one house query for each row it keeps. The helpers read
 * those fields and report failure through _query_failed and a -1 result instead of throwing, so
 * the fields must be set before they are called and the flag checked after them. The collected
 * rows are written into a workbook loaded from a template, saved in the reports folder and opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Diagnostics;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;


using System.Data.SqlClient;
using System.Data.OleDb;



using NPOI.SS.UserModel;

namespace cydevel
{
    /// <summary>
    /// Holds the parameters of one print run in fields, so the SQL builders below can read them
    /// without taking arguments.
    /// </summary>
    class f2_print_detail
    {
        /// <summary>
        /// One-based month (1..12), already shifted from the zero-based value that do_print
        /// receives.
        /// </summary>
        private int _ACTUAL_MONTH                        = 0;
        private int _ACTUAL_YEAR                         = 0;
        /// <summary>
        /// The chosen items; their Value feeds the SQL id list and their Name feeds the sheet
        /// header.
        /// </summary>
        private List<MyItem> _SPOSOB_REMONT              = null;
        /// <summary>
        /// When true, rows whose charged plus received amounts are zero are left out of the sheet.
        /// </summary>
        private bool _zero_row_control                   = false;
        /// <summary>
        /// Set by GetMKDCount, GetSquare, GetVznos or GetPostupl when their query throws; do_print
        /// reads it after each district to stop the report.
        /// </summary>
        private bool _query_failed                       = false;
        /// <summary>
        /// First and last day of the report month; the last day becomes the :SADATE
        /// account-validity date in every query.
        /// </summary>
        private DateTime _firstMonthDay                  ;
        private DateTime _lastMonthDay                   ;

        /// <summary>
        /// Entry point. Every failure path shows a message and returns before any file is written,
        /// so a failed run leaves no partial report.
        /// </summary>
        public void do_print(int ACTUAL_MONTH, int ACTUAL_YEAR, List<MyItem> SPOSOB_REMONT, bool zero_row_control)
        {
            // An empty selection is rejected here, which also means the SQL id list always holds
            // at least one chosen value.
            if (SPOSOB_REMONT.Count == 0)
            {
                MessageBox.Show("Не выбран способ формирования ФКР !", "Ф-2",
                     MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }



            // ACTUAL_MONTH arrives zero-based, so it must be in 0..11; otherwise the DateTime
            // constructor two lines below throws.
            _ACTUAL_MONTH = ACTUAL_MONTH + 1;
            _ACTUAL_YEAR = ACTUAL_YEAR;  
            _SPOSOB_REMONT = SPOSOB_REMONT;
            _zero_row_control = zero_row_control;
            _firstMonthDay = new DateTime(_ACTUAL_YEAR, _ACTUAL_MONTH, 1);
            _lastMonthDay = _firstMonthDay.AddMonths(1).AddDays(-1);  // первый день следующего месяца минус 1 день

            // Final formatted rows in sheet order: each report row is followed directly by its
            // house rows.
            List<f2_report_entity_detail> excel_rows = new List<f2_report_entity_detail>();


            string sql = string.Empty;
            // The left join keeps municipalities that have no district (their district columns
            // come back NULL), and the ordering by both names fixes the order of the report.
            sql = " select      mo.M_MOID, mo.NAME as MONAME,    adm.M_ADMID, adm.M_MOID as ADMMOID,    adm.NAME as ADMNAME   from       M_MO mo     left join     M_ADM adm on adm.M_MOID = mo.M_MOID   order by mo.NAME, adm.name ";


            DataTable dt = null;
            // If the list query fails, the error is shown and the report stops.
            try
            {
                dt = new work_with_oledb().ExecSQL_query(sql);
            }
            catch (Exception exc)
            {
                new work_with_oledb().show_err_exception(exc);
                return;
            }





            List<f2_report_element_detail> mo_adm_list = new List<f2_report_element_detail>();



            // Each row of the list becomes one element. ADMNAME of a NULL district becomes an
            // empty string, because DBNull converts to empty text.
            foreach (DataRow dr in dt.Rows)
            {
                f2_report_element_detail r = new f2_report_element_detail();
                r.M_MOID = int.Parse(dr["M_MOID"].ToString());
                r.MONAME = dr["MONAME"].ToString();
                // A municipality with no district gives null ids; -1 matches no district.
                r.M_ADMID = dr.IsNull("M_ADMID") ? -1 : int.Parse(dr["M_ADMID"].ToString());
                r.ADMMOID = dr.IsNull("ADMMOID") ? -1 : int.Parse(dr["ADMMOID"].ToString());
                r.ADMNAME = dr["ADMNAME"].ToString();
                mo_adm_list.Add(r);
            }



            List<f2_report_element_detail> report_rows = new List<f2_report_element_detail>();


            // GroupBy in LINQ to Objects keeps first-seen order, so each municipality appears
            // once, in the name order of the query.
            foreach (var r_outer in mo_adm_list.GroupBy(r => r.M_MOID).Select(g => g.First()))
            {


                List<f2_report_element_detail> adm_rows = new List<f2_report_element_detail>();



                // Visits every district row of this municipality, including the single -1 row of a
                // municipality without districts.
                foreach (var r in mo_adm_list.Where(_r => _r.M_MOID == r_outer.M_MOID))
                {
                    f2_report_element_detail z = new f2_report_element_detail();

                    z.M_MOID = r.M_MOID;
                    z.MONAME = r_outer.MONAME;
                    z.M_ADMID = r.M_ADMID;
                    z.ADMNAME = r.ADMNAME;


                    // Each of the four calls runs its own query with this municipality id and
                    // district id, and all of them filter by the same month and chosen items.
                    z.Кол_во_МКД = GetMKDCount(z.M_MOID, z.M_ADMID);
                    z.Общая_площадь_помещений = GetSquare(z.M_MOID, z.M_ADMID);
                    z.Сумма_начисленных_взносов = GetVznos(z.M_MOID, z.M_ADMID);
                    z.Поступление = GetPostupl(z.M_MOID, z.M_ADMID);
                    // A failed query has shown its error and given -1: no report is made.
                    if (_query_failed) return;

                    // Percent of the charged amount that was received. For example, received 45
                    // and charged 60 gives 45*100/60 = 75. A zero charge leaves the percent at 0
                    // instead of dividing by zero.
                    z.Процент = 0.0M;
                    if (z.Сумма_начисленных_взносов > 0.0M)
                    {
                        z.Процент = ((z.Поступление * 100M) / z.Сумма_начисленных_взносов);
                    }

                    // Calculated marks the rows that feed the grand total, and italic marks
                    // district rows in the sheet.
                    z.Calculated = true;
                    z.isBold = false;
                    z.isItalic = true;
                    adm_rows.Add(z);

                }

                // Municipality subtotal built from its district rows. It is bold and is written
                // above them.
                f2_report_element_detail mo_sum = new f2_report_element_detail();

                mo_sum.Кол_во_МКД = adm_rows.Sum(snr => snr.Кол_во_МКД);
                mo_sum.Общая_площадь_помещений = adm_rows.Sum(snr => snr.Общая_площадь_помещений);
                mo_sum.Сумма_начисленных_взносов = adm_rows.Sum(snr => snr.Сумма_начисленных_взносов);
                mo_sum.Поступление = adm_rows.Sum(snr => snr.Поступление);
                mo_sum.Процент = 0.0M;
                if (mo_sum.Сумма_начисленных_взносов > 0.0M)
                {
                    mo_sum.Процент = ((mo_sum.Поступление * 100M) / mo_sum.Сумма_начисленных_взносов);
                }
                mo_sum.MONAME = r_outer.MONAME;
                mo_sum.isBold = true;
                // The subtotal takes the municipality id from its districts and district id -1, so
                // the house query later run for this row filters on district -1.
                mo_sum.M_MOID = adm_rows.Last().M_MOID;
                mo_sum.M_ADMID = -1;

                report_rows.Add(mo_sum);

                // A municipality with exactly one district row either shows that district under
                // the subtotal or merges the two, depending on the names.
                if (adm_rows.Count == 1)
                {
                    if (r_outer.MONAME != adm_rows[0].ADMNAME)
                    {
                        // The first column shows MONAME, so the district name is copied there
                        // before the row is added.
                        adm_rows[0].MONAME = adm_rows[0].ADMNAME;
                        report_rows.Add(adm_rows[0]);
                    }
                    else
                    {
                        // When the one district has the municipality's own name, no separate
                        // district row is shown. Instead the subtotal takes the district's ids and
                        // the Calculated flag, so its house list and its share of the grand total
                        // come from that district.
                        report_rows.Last().M_MOID = adm_rows[0].M_MOID;
                        report_rows.Last().M_ADMID = adm_rows[0].M_ADMID;
                        report_rows.Last().Calculated = true;
                    }
                }
                else
                    foreach (var it in adm_rows)
                    {
                        // With several districts, each district row is added after the subtotal
                        // and labelled with its own name.
                        it.MONAME = it.ADMNAME;
                        report_rows.Add(it);
                    }
         
            }

            // итого
            f2_report_element_detail itog = new f2_report_element_detail();
            // Only rows flagged Calculated are summed: the district rows and any subtotal that
            // absorbed its single same-named district. This keeps each district from being counted
            // twice, once on its own and once inside its municipality's subtotal.
            itog.Кол_во_МКД = report_rows.Where(i => i.Calculated).Sum(snr => snr.Кол_во_МКД);
            itog.Общая_площадь_помещений = report_rows.Where(i => i.Calculated).Sum(snr => snr.Общая_площадь_помещений);
            itog.Сумма_начисленных_взносов = report_rows.Where(i => i.Calculated).Sum(snr => snr.Сумма_начисленных_взносов);
            itog.Поступление = report_rows.Where(i => i.Calculated).Sum(snr => snr.Поступление);
            itog.Процент = 0.0M;
            if (itog.Сумма_начисленных_взносов > 0.0M)
            {
                itog.Процент = ((itog.Поступление * 100M) / itog.Сумма_начисленных_взносов);
            }
            itog.MONAME = "Итого";
            itog.isBold = true; 
            report_rows.Add(itog);


            // Each report row is formatted as text and then followed by the houses returned for
            // its municipality and district.
            foreach (var r in report_rows)
            {
                f2_report_entity_detail z = new f2_report_entity_detail();

                z.Район = r.MONAME;
                z.Кол_во_МКД = r.Кол_во_МКД.ToString();
                z.Общая_площадь_помещений = string.Format("{0:0.00}", r.Общая_площадь_помещений);
                z.Сумма_начисленных_взносов = string.Format("{0:0.00}", r.Сумма_начисленных_взносов);
                z.Поступление = string.Format("{0:0.00}", r.Поступление);
                z.Процент = string.Format("{0:0.00}", r.Процент);
                z.isBold = r.isBold;
                z.isItalic = r.isItalic;

                // The continue here also skips this row's house query, so a zero summary row hides
                // its houses as well.
                if(_zero_row_control)
                    if ((r.Сумма_начисленных_взносов + r.Поступление) == 0)
                        continue;
                excel_rows.Add(z);




                // Returns one row per house of this municipality and district. MKDNAME joins the
                // licence number (-1 when missing), the settlement name and type, the street type
                // and name, and the house number. NACH and POSTUPL sum each house's charged and
                // received amounts for months up to :ACTUAL. The final filter keeps only houses
                // matched by the first _sa subquery: an account valid on :SADATE whose smallest
                // non-excluded method id is in the chosen list.
                sql = " SELECT convert(varchar(255),  COALESCE(m.MKD_LIC_NUMBER,-1)) + ', ' + COALESCE(nasp.NAME, '') + ' ' + COALESCE(nasptype.NAME,'') + ', ' + COALESCE(ut.NAME,'') + ' ' + COALESCE(m.ULICA_NAME,'') + ', ' + COALESCE(m.DOM_NUMBER, '') AS MKDNAME,     "
                      + "     COALESCE(m.DOM_SQUARE, 0.0) AS DOM_SQUARE,    "
                      + "     COALESCE(NACH.NACH_PO_PLANU, 0.0) AS NACH_PO_PLANU,    "
                      + "     COALESCE(POSTUPL.POSTUPL, 0.0) AS POSTUPL    "
                      + "     FROM O_MKD m "
                      + "             left join  "
                      + "             ("
                      + "                     select \t"
                      + "                    count(*) as count_sbsp2,  sa2.O_MKDID "
                      + "                    from O_SPECACCOUNT sa2 "
                      + "                    inner join M_SPOSOB_REMONT spsb2 on sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID "
                      + "\t\t                    and COALESCE(spsb2.EXCLUDED, 0) <> 1"
                      + "                   where convert(datetime, ':SADATE') BETWEEN sa2.PERIOD_BEGIN and COALESCE(sa2.PERIOD_END, '2100-01-01')  "
                      + "                   group by sa2.O_MKDID "
                      + "                    having count(*) >= 1 and min(spsb2.M_SPOSOB_REMONTID) in \t\t\t\t"
                      + "                   :SPOSOB_REMONT"
                      + "           ) _sa on  m.O_MKDID = _sa.O_MKDID " 


                      + "    LEFT JOIN M_NASPUNKT nasp ON m.M_NASPUNKTID = nasp.M_NASPUNKTID    "
                      + "    LEFT JOIN M_NASPUNKT_TYPE nasptype ON nasptype.M_NASPUNKT_TYPEID = nasp.M_NASPUNKT_TYPEID    "
                      + "    LEFT JOIN M_ULICA_TYPE ut ON ut.M_ULICA_TYPEID = m.M_ULICA_TYPEID    "
                      + "    LEFT JOIN    "
                      + "    (   "
                      + "       select NACH_PO_PLANU , _money.O_MKDID   "
                      + "       from  " 
                      + "           ("
                      + "               select COALESCE(SUM(_money.NACH_PO_PLANU), 0.0) AS NACH_PO_PLANU , mkd3.O_MKDID   "
                      + "               from O_MONEY _money  "
                      + "               left join O_SPECACCOUNT sa3 on sa3.O_SPECACCOUNTID = _money.O_SPECACCOUNTID  "
                      + "               left join O_MKD mkd3 on mkd3.O_MKDID = sa3.O_MKDID  "
                      + "               WHERE mkd3.M_MOID = :M_MOID   "
                      + "               AND mkd3.M_ADMID = :M_ADMID   "
                      + "               AND mkd3.MKD_LIC_NUMBER < 100000  "
                      + "               AND (_money.ACTUAL_YEAR*1000 + _money.ACTUAL_MONTH) <= :ACTUAL   "
                      + "               group by mkd3.O_MKDID   "
                      + "            ) _money" 
                      + "            left join"
                      + "            ("
                      + "                     select \t"
                      + "                    count(*) as count_sbsp2,  sa2.O_MKDID "
                      + "                    from O_SPECACCOUNT sa2 "
                      + "                    inner join M_SPOSOB_REMONT spsb2 on sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID "
                      + "\t\t                    and COALESCE(spsb2.EXCLUDED, 0) <> 1"
                      + "                    group by sa2.O_MKDID "
                      + "                    having count(*) >= 1 and min(spsb2.M_SPOSOB_REMONTID) in \t\t\t\t"
                      + "                   :SPOSOB_REMONT"
                      + "           ) _sa on  _money.O_MKDID = _sa.O_MKDID  "
                      + "     ) NACH ON NACH.O_MKDID = m.O_MKDID  "
                      + "   LEFT JOIN  "
                      + "     ("
                      + "       select POSTUPL , _money.O_MKDID   "
                      + "       from  " 
                      + "         ("
                      + "              select COALESCE(SUM(_money.FACT_POSTUPL + _money.DOHOD_CORRETION), 0.0) AS POSTUPL , mkd3.O_MKDID   "
                      + "              from O_MONEY _money  "
                      + "              left join O_SPECACCOUNT sa3 on sa3.O_SPECACCOUNTID = _money.O_SPECACCOUNTID  "
                      + "              left join O_MKD mkd3 on mkd3.O_MKDID = sa3.O_MKDID  "
                      + "              WHERE mkd3.M_MOID =:M_MOID   "
                      + "              AND mkd3.M_ADMID =:M_ADMID   "
                      + "              AND mkd3.MKD_LIC_NUMBER < 100000  "
                      + "              AND (_money.ACTUAL_YEAR*1000 + _money.ACTUAL_MONTH) <= :ACTUAL   "
                      + "              group by mkd3.O_MKDID   "
                      + "         ) _money"
                      + "        left join"
                      + "       ("
                      + "                     select \t"
                      + "                    count(*) as count_sbsp2,  sa2.O_MKDID "
                      + "                    from O_SPECACCOUNT sa2 "
                      + "                    inner join M_SPOSOB_REMONT spsb2 on sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID "
                      + "\t\t                    and COALESCE(spsb2.EXCLUDED, 0) <> 1"
                      + "                   group by sa2.O_MKDID "
                      + "                    having count(*) >= 1 and min(spsb2.M_SPOSOB_REMONTID) in \t\t\t\t"
                      + "                   :SPOSOB_REMONT"
                      + "    ) _sa on  _money.O_MKDID = _sa.O_MKDID "
                      + "    ) POSTUPL ON m.O_MKDID = POSTUPL.O_MKDID   "
                      + "   "
                      + "    WHERE m.M_MOID = :M_MOID     "
                      + "     AND m.M_ADMID = :M_ADMID    "
                      + "     AND m.MKD_LIC_NUMBER < 100000 "
                      + "     and COALESCE(m.MKD_LIC_NUMBER,0) between 1 and 99999 "
                      + "     and COALESCE(m.COD_BARS,0) > 0    "
                      + "     and COALESCE(m.COD_BARS,0) > 0    "
                      + "     AND _sa.O_MKDID IS NOT NULL    ";


                // Placeholders are filled in by plain text replacement, so each placeholder name
                // must not appear elsewhere in the SQL text. :SADATE is built as year, padded day,
                // month. For example, zero-based month 2 becomes month 3, whose last day is the
                // 31st, giving <year>-31-3.
                sql = sql.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
                sql = sql.Replace(":M_MOID", r.M_MOID.ToString());
                sql = sql.Replace(":M_ADMID", r.M_ADMID.ToString());
                sql = sql.Replace(":SADATE", ":YEAR-:DAY-:MONTH".Replace(":YEAR", this._lastMonthDay.Year.ToString()).Replace(":DAY", this._lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", this._lastMonthDay.Month.ToString()));
                // The month key is year*1000+month, matching the same expression on O_MONEY, so
                // every month up to and including the chosen one is counted. For example, year Y
                // and month 3 give Y*1000+3, and any month of year Y-1 gives a smaller key.
                sql = sql.Replace(":ACTUAL", (_ACTUAL_YEAR  * 1000 + _ACTUAL_MONTH).ToString());


                DataTable _mkd = null;
                try
                {
                    // A failed house query shows the error and abandons the whole report,
                    // including rows already collected.
                    _mkd = new work_with_oledb().ExecSQL_query(sql);
                }
                catch (Exception exc)
                {
                    new work_with_oledb().show_err_exception(exc);
                    return;
                }

                // Each house becomes a plain row with its description in the second column and its
                // amounts formatted to two decimals.
                foreach(DataRow dr in _mkd.Rows)
                {
                    f2_report_entity_detail ff = new f2_report_entity_detail();
                    ff.Район = r.MONAME;
                    ff.Кол_во_МКД = dr["MKDNAME"].ToString();
                    ff.Общая_площадь_помещений = string.Format("{0:0.00}", decimal.Parse(dr["DOM_SQUARE"].ToString()));
                    ff.Сумма_начисленных_взносов = string.Format("{0:0.00}", decimal.Parse(dr["NACH_PO_PLANU"].ToString()));
                    ff.Поступление = string.Format("{0:0.00}", decimal.Parse(dr["POSTUPL"].ToString()));
                    decimal procent = 0.0M;
                    // The percent is received divided by charged times 100, and it stays 0 when
                    // nothing was charged.
                    if (decimal.Parse(dr["NACH_PO_PLANU"].ToString()) != 0.0M)
                    {
                        procent = (decimal.Parse(dr["POSTUPL"].ToString()) / decimal.Parse(dr["NACH_PO_PLANU"].ToString()) * 100M);
                    }
                    ff.Процент = string.Format("{0:0.00}", procent);
                    ff.isBold = false;
                    ff.isItalic = false;
                    // Zero control is checked again for each house, on the formatted values parsed
                    // back to decimals.
                    if (_zero_row_control)
                        if (decimal.Parse(ff.Сумма_начисленных_взносов) + decimal.Parse(ff.Поступление) == 0.0M)
                            continue;
                    
                    excel_rows.Add(ff);

                }

            }







            // The template is read from the templates folder next to the executable. If it is
            // missing, an error is shown and nothing is produced.
            FileStream file_xls_tmp = null;
            try
            {
                file_xls_tmp = new FileStream(Path.GetDirectoryName(Application.ExecutablePath) + "\\templates\\f2_detail.xls", FileMode.Open, FileAccess.Read);
            }
            catch (Exception exc) { MessageBox.Show(exc.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

            // The template is opened read-only; all changes go only into the new file written
            // below.
            HSSFWorkbook xls = new HSSFWorkbook(file_xls_tmp);
            // The template must contain a sheet with this name for the rows below to be created.
            ISheet sheet_org_info = xls.GetSheet("Лист1");

            // Plain style: thin borders on all sides, centered, wrapped, Calibri 10.
            NPOI.SS.UserModel.IFont font_format_Border4 = xls.CreateFont();
            font_format_Border4.FontHeightInPoints = 10;
            font_format_Border4.FontName           = "Calibri";
            NPOI.SS.UserModel.ICellStyle cellStyle_format_Border4 = xls.CreateCellStyle();
            cellStyle_format_Border4.BorderBottom   = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4.BorderRight    = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4.BorderLeft     = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4.BorderTop      = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4.Alignment      = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle_format_Border4.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            cellStyle_format_Border4.WrapText       = true ;
            cellStyle_format_Border4.SetFont(font_format_Border4);

            // Same as the plain style but left-aligned. It is used only for the second column of
            // plain rows, where the house descriptions go.
            NPOI.SS.UserModel.IFont font_format_Border4_left = xls.CreateFont();
            font_format_Border4_left.FontHeightInPoints = 10;
            font_format_Border4_left.FontName           = "Calibri";
            NPOI.SS.UserModel.ICellStyle cellStyle_format_Border4_left = xls.CreateCellStyle();
            cellStyle_format_Border4_left.BorderBottom   = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_left.BorderRight    = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_left.BorderLeft     = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_left.BorderTop      = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_left.Alignment      = NPOI.SS.UserModel.HorizontalAlignment.Left ;
            cellStyle_format_Border4_left.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            cellStyle_format_Border4_left.WrapText       = true ;
            cellStyle_format_Border4_left.SetFont(font_format_Border4_left);


            // жирный
            NPOI.SS.UserModel.IFont font_format_Border4_b = xls.CreateFont();
            font_format_Border4_b.FontHeightInPoints = 10;
            font_format_Border4_b.FontName           = "Calibri";
            font_format_Border4_b.Boldweight = (short)FontBoldWeight.Bold;
            NPOI.SS.UserModel.ICellStyle cellStyle_format_Border4_b = xls.CreateCellStyle();
            cellStyle_format_Border4_b.BorderBottom   = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_b.BorderRight    = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_b.BorderLeft     = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_b.BorderTop      = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_b.Alignment      = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle_format_Border4_b.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            cellStyle_format_Border4_b.WrapText       = true;
            cellStyle_format_Border4_b.SetFont(font_format_Border4_b);

            // курсив
            NPOI.SS.UserModel.IFont font_format_Border4_i = xls.CreateFont();
            font_format_Border4_i.FontHeightInPoints = 10;
            font_format_Border4_i.FontName           = "Calibri";
            font_format_Border4_i.IsItalic           = true;
            NPOI.SS.UserModel.ICellStyle cellStyle_format_Border4_i = xls.CreateCellStyle();
            cellStyle_format_Border4_i.BorderBottom      = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_i.BorderRight       = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_i.BorderLeft        = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_i.BorderTop         = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle_format_Border4_i.Alignment         = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle_format_Border4_i.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            cellStyle_format_Border4_i.WrapText          = true;
            cellStyle_format_Border4_i.SetFont(font_format_Border4_i);

            

            NPOI.SS.UserModel.IRow row_head_date = sheet_org_info.CreateRow(2);
            // The day after the last day of the month is the first day of the next month, and that
            // date is shown as the report date.
            row_head_date.CreateCell(0).SetCellValue("на дату : " + this._lastMonthDay.AddDays(1).ToShortDateString());

            NPOI.SS.UserModel.IRow row_head_sposob = sheet_org_info.CreateRow(1);

            // Row 1 lists the names of the chosen items.
            row_head_sposob.CreateCell(0).SetCellValue(GetSPOSOB_REMONT_Names_string4Report());

            // rowIndex is incremented before use, so the first data row lands at index firstRow +
            // 1 = 4.
            int rowIndex = 0;             //строка таблицы в Excele
            int firstRow = 3;             //начальная строка записей

            foreach (f2_report_entity_detail w in excel_rows)
            {
                rowIndex++;

                NPOI.SS.UserModel.IRow row = sheet_org_info.CreateRow(firstRow + rowIndex);
                row.CreateCell(0).SetCellValue(w.Район);
                row.CreateCell(1).SetCellValue(w.Кол_во_МКД);
                // The formatted strings are parsed back into numbers so these cells hold numbers
                // rather than text. Formatting and parsing both use the current culture.
                row.CreateCell(2).SetCellValue(Double.Parse(w.Общая_площадь_помещений));
                row.CreateCell(3).SetCellValue(Double.Parse(w.Сумма_начисленных_взносов));
                row.CreateCell(4).SetCellValue(Double.Parse(w.Поступление));
                row.CreateCell(5).SetCellValue(Double.Parse(w.Процент));

                // Bold wins over italic, and italic wins over plain, so a subtotal is always bold.
                row.GetCell(0).CellStyle = w.isBold ? cellStyle_format_Border4_b : (w.isItalic ? cellStyle_format_Border4_i :cellStyle_format_Border4);
                row.GetCell(1).CellStyle = w.isBold ? cellStyle_format_Border4_b : (w.isItalic ? cellStyle_format_Border4_i :cellStyle_format_Border4_left);
                row.GetCell(2).CellStyle = w.isBold ? cellStyle_format_Border4_b : (w.isItalic ? cellStyle_format_Border4_i :cellStyle_format_Border4);
                row.GetCell(3).CellStyle = w.isBold ? cellStyle_format_Border4_b : (w.isItalic ? cellStyle_format_Border4_i :cellStyle_format_Border4);
                row.GetCell(4).CellStyle = w.isBold ? cellStyle_format_Border4_b : (w.isItalic ? cellStyle_format_Border4_i :cellStyle_format_Border4);
                row.GetCell(5).CellStyle = w.isBold ? cellStyle_format_Border4_b : (w.isItalic ? cellStyle_format_Border4_i :cellStyle_format_Border4);
            }

            // The name combines the current time, with colons replaced, and the date.
            // FileMode.Create below overwrites an earlier report made in the same minute.
            string outfn = "f2__detail_" + System.DateTime.Now.ToShortTimeString().Replace(":", "_") + "_____" + System.DateTime.Now.ToShortDateString() + ".xls";

            try
            {

                FileStream file = new FileStream(Path.GetDirectoryName(Application.ExecutablePath) + "\\reports\\" + outfn, FileMode.Create);

                xls.Write(file);
                file.Close();

                // The saved file is opened with xdg-open, using a quoted path with the backslashes
                // turned into forward slashes.
                Process.Start("xdg-open", "\"" + (Path.GetDirectoryName(Application.ExecutablePath) + "\\reports\\" + outfn).Replace('\\', '/') + "\"");
            }
            catch (Exception exc)
            {
                // Any failure in saving or opening is reported in a message box.
                MessageBox.Show(exc.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Joins the names of the chosen items for the sheet header, skipping items whose Value is
        /// -1, and then drops the trailing comma. For example, A(3), B(-1), C(5) gives "A,C".
        /// </summary>
        private string GetSPOSOB_REMONT_Names_string4Report()
        {
            string _res_string = string.Empty;
            foreach (MyItem _i in _SPOSOB_REMONT)
            {
                if (_i.Value == -1)   
                    continue;
                _res_string += _i.Name;
                _res_string += ",";
            }
            _res_string = _res_string.Substring(0, _res_string.Length - 1);

            return _res_string;
        }

        /// <summary>
        /// Builds the SQL IN list from every chosen Value, with -1 appended to close the list after
        /// the last comma. For example, values 3 and 5 give "(3,5,-1)".
        /// </summary>
        private string GetSPOSOB_REMONT_string4Query()
        {
            string _res_string = string.Empty;
            _res_string += "(";
            foreach (MyItem _i in _SPOSOB_REMONT)
            {
                _res_string += _i.Value.ToString();
                _res_string += ",";
            }
            _res_string += ("-1");
            _res_string += ")";

            return _res_string;
        }

        /// <summary>
        /// Counts the houses of one municipality and district that have a licence number in
        /// 1..99999, a positive COD_BARS, and an account valid on :SADATE with a chosen method. On
        /// query failure it shows the error, sets _query_failed and returns -1.
        /// </summary>
        private int GetMKDCount(int M_MOID, int M_ADMID)
        {
            string sql = String.Empty;

            sql = "select "
                + "   COUNT(*) as cc"
                + " from O_MKD m "
                + "left join O_SPECACCOUNT sa on sa.O_MKDID = m.O_MKDID  "
                + "    and convert(datetime, ':SADATE') BETWEEN sa.PERIOD_BEGIN and COALESCE(sa.PERIOD_END, '2100-01-01')  "
                + "    and sa.M_SPOSOB_REMONTID in :SPOSOB_REMONT "
                + "where M_MOID = :M_MOID and M_ADMID = :M_ADMID and COALESCE(m.MKD_LIC_NUMBER,0) between 1 and 99999 and COALESCE(m.COD_BARS,0) > 0  "
                + "and sa.O_SPECACCOUNTID is NOT NULL ";
            // The same text substitution as in do_print, including the year-day-month form of
            // :SADATE.
            sql = sql.Replace(":M_MOID", M_MOID.ToString());
            sql = sql.Replace(":M_ADMID", M_ADMID.ToString());
            sql = sql.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            sql = sql.Replace(":SADATE", ":YEAR-:DAY-:MONTH".Replace(":YEAR", this._lastMonthDay.Year.ToString()).Replace(":DAY", this._lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", this._lastMonthDay.Month.ToString()));

            DataTable r = null;

            try
            {
                r = new work_with_oledb().ExecSQL_query(sql);

            }
            catch (Exception exc)
            {
                new work_with_oledb().show_err_exception(exc);
                _query_failed = true;
                return -1;
            }

            // COUNT(*) always returns one row, so the first row holds the result.
            return int.Parse(r.Rows[0]["cc"].ToString());
        }

        /// <summary>
        /// Sums the floor area of the same kind of houses as GetMKDCount, filtered by the account
        /// valid on :SADATE with a chosen method. Failure is reported in the same way, with -1 and
        /// _query_failed.
        /// </summary>
        private decimal GetSquare(int M_MOID, int M_ADMID)
        {
            string sql = String.Empty;



            sql = "select "
                + "   COALESCE(SUM(COALESCE(DOM_SQUARE, 0,0)), 0,0) as cc"
                + " from O_MKD m "
                + "left join O_SPECACCOUNT sa on sa.O_MKDID = m.O_MKDID "
                + "    and convert(datetime, ':SADATE') BETWEEN sa.PERIOD_BEGIN and COALESCE(sa.PERIOD_END, '2100-01-01')  "
                + "    and sa.M_SPOSOB_REMONTID in :SPOSOB_REMONT "
                + "where M_MOID = :M_MOID and M_ADMID = :M_ADMID "
                + "and m.MKD_LIC_NUMBER < 100000 "
                + "and COALESCE(m.COD_BARS,0) > 0  "
                + "and sa.O_SPECACCOUNTID is NOT NULL ";

            sql = sql.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            sql = sql.Replace(":M_MOID", M_MOID.ToString());
            sql = sql.Replace(":M_ADMID", M_ADMID.ToString());
            sql = sql.Replace(":SADATE", ":YEAR-:DAY-:MONTH".Replace(":YEAR", this._lastMonthDay.Year.ToString()).Replace(":DAY", this._lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", this._lastMonthDay.Month.ToString()));


            DataTable r = null;

            try
            {
                r = new work_with_oledb().ExecSQL_query(sql);

            }
            catch (Exception exc)
            {
                new work_with_oledb().show_err_exception(exc);
                _query_failed = true;
                return -1;
            }

            return decimal.Parse(r.Rows[0]["cc"].ToString());
        }

        /// <summary>
        /// Charged amount for one municipality and district. The inner query sums NACH_PO_PLANU per
        /// house for months up to :ACTUAL, keeping only houses with an account valid on :SADATE
        /// whose method is chosen and not excluded. The outer query adds the per-house sums, and
        /// COALESCE gives 0 when no house matches.
        /// </summary>
        private decimal GetVznos(int M_MOID, int M_ADMID)
        {
            string sql = String.Empty;

            sql = " SELECT "
                + "   COALESCE(SUM(_money.NACH_PO_PLANU), 0.0) AS NACH_PO_PLANU"
                + " FROM ("
                + "   SELECT "
                + "     sum(_money.NACH_PO_PLANU) as NACH_PO_PLANU, "
                + "     mkd3.O_MKDID "
                + "   FROM O_MONEY _money "
                + "   LEFT JOIN O_SPECACCOUNT sa3 "
                + "     ON sa3.O_SPECACCOUNTID = _money.O_SPECACCOUNTID "
                + "   LEFT JOIN O_MKD mkd3 "
                + "     ON mkd3.O_MKDID = sa3.O_MKDID "
                + "   LEFT JOIN " 
                + "   O_SPECACCOUNT sa2 on sa2.O_MKDID = mkd3.O_MKDID "
                + "   INNER JOIN M_SPOSOB_REMONT spsb2  "
                + "     ON sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID "
                + "     AND COALESCE(spsb2.EXCLUDED, 0) <> 1"
                + "     AND spsb2.M_SPOSOB_REMONTID IN :SPOSOB_REMONT  "
                + "     and ':SADATE' between sa2.PERIOD_BEGIN and COALESCE(sa2.PERIOD_END, '2100-01-01') "
                + "   WHERE mkd3.M_MOID = :M_MOID "
                + "   AND mkd3.M_ADMID = :M_ADMID "
                + "   AND mkd3.MKD_LIC_NUMBER < 100000 and COALESCE(mkd3.MKD_LIC_NUMBER,0) between 1 and 99999 and COALESCE(mkd3.COD_BARS,0) > 0 "
                + "   AND (_money.ACTUAL_YEAR * 1000 + _money.ACTUAL_MONTH) <= :ACTUAL "
                + "   GROUP BY mkd3.O_MKDID "
                + "   ) _money ";

            sql = sql.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            sql = sql.Replace(":M_MOID", M_MOID.ToString());
            sql = sql.Replace(":M_ADMID", M_ADMID.ToString());
            sql = sql.Replace(":SADATE", ":YEAR-:DAY-:MONTH".Replace(":YEAR", this._lastMonthDay.Year.ToString()).Replace(":DAY", this._lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", this._lastMonthDay.Month.ToString()));
            // The same year*1000+month key as the house query, so the district totals and the
            // house rows cover the same months.
            sql = sql.Replace(":ACTUAL", (_ACTUAL_YEAR * 1000 + _ACTUAL_MONTH).ToString());




            DataTable r = null;
            try
            {
                r = new work_with_oledb().ExecSQL_query(sql);

            }
            catch (Exception exc)
            {
                new work_with_oledb().show_err_exception(exc);
                _query_failed = true;
                return -1;
            }

            // The outer aggregate always yields one row, so reading the first row is enough.
            return decimal.Parse(r.Rows[0]["NACH_PO_PLANU"].ToString());
        }

        /// <summary>
        /// Received amount for one municipality and district. It is built like GetVznos, but each
        /// house sums FACT_POSTUPL plus DOHOD_CORRETION, which is the same received figure the
        /// house query shows per house.
        /// </summary>
        private decimal GetPostupl(int M_MOID, int M_ADMID)
        {
            string sql = String.Empty;

            sql = " SELECT "
                + "   COALESCE(SUM(_money.FACT_POSTUPL), 0.0) AS FACT_POSTUPL"
                + " FROM ("
                + "   SELECT "
                + "     sum(_money.FACT_POSTUPL + _money.DOHOD_CORRETION) as FACT_POSTUPL, "
                + "     mkd3.O_MKDID "
                + "   FROM O_MONEY _money "
                + "   LEFT JOIN O_SPECACCOUNT sa3 "
                + "     ON sa3.O_SPECACCOUNTID = _money.O_SPECACCOUNTID "
                + "   LEFT JOIN O_MKD mkd3 "
                + "     ON mkd3.O_MKDID = sa3.O_MKDID "
                + "   LEFT JOIN "
                + "   O_SPECACCOUNT sa2 on sa2.O_MKDID = mkd3.O_MKDID  "
                + "   INNER JOIN M_SPOSOB_REMONT spsb2 "
                + "     ON sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID "
                + "     AND COALESCE(spsb2.EXCLUDED, 0) <> 1"
                + "     AND spsb2.M_SPOSOB_REMONTID IN :SPOSOB_REMONT  "
                + "     and ':SADATE' between sa2.PERIOD_BEGIN and COALESCE(sa2.PERIOD_END, '2100-01-01') "
                + "   WHERE mkd3.M_MOID = :M_MOID "
                + "   AND mkd3.M_ADMID = :M_ADMID "
                + "   AND mkd3.MKD_LIC_NUMBER < 100000 and COALESCE(mkd3.MKD_LIC_NUMBER,0) between 1 and 99999 and COALESCE(mkd3.COD_BARS,0) > 0 "
                + "   AND (_money.ACTUAL_YEAR * 1000 + _money.ACTUAL_MONTH) <= :ACTUAL "
                + "   GROUP BY mkd3.O_MKDID "
                + "   ) _money ";

            sql = sql.Replace(":SPOSOB_REMONT", GetSPOSOB_REMONT_string4Query());
            sql = sql.Replace(":M_MOID", M_MOID.ToString());
            sql = sql.Replace(":M_ADMID", M_ADMID.ToString());
            sql = sql.Replace(":SADATE", ":YEAR-:DAY-:MONTH".Replace(":YEAR", this._lastMonthDay.Year.ToString()).Replace(":DAY", this._lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", this._lastMonthDay.Month.ToString()));
            sql = sql.Replace(":ACTUAL", (_ACTUAL_YEAR * 1000 + _ACTUAL_MONTH).ToString());

            DataTable r = null;

            try
            {
                r = new work_with_oledb().ExecSQL_query(sql);

            }
            catch (Exception exc)
            {
                new work_with_oledb().show_err_exception(exc);
                _query_failed = true;
                return -1;
            }

            // Returns the one aggregate row. On failure the caller sees -1 together with the
            // _query_failed flag.
            return decimal.Parse(r.Rows[0]["FACT_POSTUPL"].ToString());
        }





    }
}
