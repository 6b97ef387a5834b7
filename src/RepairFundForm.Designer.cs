using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Linq;
 
namespace cydevel
{
    public class RepairFundForm : Form
    {
        private CheckBox checkBox2;
        private Label label2;
        private ComboBox comboBox2;
        private ComboBox comboBox1;
        private CheckedListBox checkedListBox1;
        private Label label1;
        private Button button2;
        private Button button1;

        private bool activated = false;

        private IContainer components = null;

        internal const string SPOSOB_REMONT_query = @"select * from M_SPOSOB_REMONT where COALESCE(excluded,0) <> 1 order by NAME";
        
        public RepairFundForm()
        {
            InitializeComponent();
        }

        private void RepairFundForm_Activated(object sender, EventArgs e)
        {
            if (activated) return;

            activated = true;

            comboBox1.SelectedIndex = DateTime.Now.Month - 1;
            // The year list runs from 2015; the years up to this one are added to it here.
            for (int year = 2015 + comboBox2.Items.Count; year <= DateTime.Now.Year; year++)
                comboBox2.Items.Add(year.ToString());
            comboBox2.SelectedIndex = DateTime.Now.Year - 2015;

            DataTable dt = null;
            try
            {
                dt = new work_with_oledb().ExecSQL_query(SPOSOB_REMONT_query);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка !");
                return;
            }
            List<MyItem> SPOSOB_REMONT_list = new List<MyItem>();
            foreach (DataRow r in dt.Rows)
            {

                SPOSOB_REMONT_list.Add(new MyItem(r["NAME"].ToString(), int.Parse(r["M_SPOSOB_REMONTID"].ToString())));

            }
            checkedListBox1.Items.Clear();
            foreach (MyItem mi in SPOSOB_REMONT_list)
            {
                checkedListBox1.Items.Add(mi, true);
            }
            checkedListBox1.Invalidate();
            
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.button1.Enabled = false;

            List<MyItem> SPOSOB_REMONT_list = new List<MyItem>();
            for (int i = 0; i < checkedListBox1.Items.Count; i++)
            {
                if (checkedListBox1.GetItemChecked(i))
                {
                    SPOSOB_REMONT_list.Add((MyItem)checkedListBox1.Items[i]);

                }

            }

            int tMonth = comboBox1.SelectedIndex;
            int tYear = int.Parse(comboBox2.SelectedItem.ToString());

              new  kp11_print().do_print(tMonth, tYear, SPOSOB_REMONT_list);
              Close();
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < checkedListBox1.Items.Count; i++)
            {
                checkedListBox1.SetItemChecked(i, checkBox2.Checked);

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RepairFundForm));
            this.checkBox2 = new CheckBox();
            this.label2 = new Label();
            this.comboBox2 = new ComboBox();
            this.comboBox1 = new ComboBox();
            this.checkedListBox1 = new CheckedListBox();
            this.label1 = new Label();
            this.button2 = new Button();
            this.button1 = new Button();
            this.SuspendLayout();
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Checked = true;
            this.checkBox2.CheckState = CheckState.Checked;
            this.checkBox2.Location = new Point(41, 242);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(91, 17);
            this.checkBox2.TabIndex = 103;
            this.checkBox2.Text = "Выбрать все";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new EventHandler(this.checkBox2_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(20, 265);
            this.label2.Name = "label2";
            this.label2.Size = new Size(52, 13);
            this.label2.TabIndex = 101;
            this.label2.Text = "На дату :";
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Items.AddRange(new object[] {
            "2015",
            "2016",
            "2017",
            "2018",
            "2019",
            "2020",
            "2021",
            "2022",
            "2023",
            "2024",
            "2025"});
            this.comboBox2.Location = new Point(141, 283);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new Size(62, 21);
            this.comboBox2.TabIndex = 100;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "ЯНВАРЬ",
            "ФЕВРАЛЬ",
            "МАРТ",
            "АПРЕЛЬ",
            "МАЙ",
            "ИЮНЬ",
            "ИЮЛЬ",
            "АВГУСТ",
            "СЕНТЯБРЬ",
            "ОКТЯБРЬ",
            "НОЯБРЬ",
            "ДЕКАБРЬ"});
            this.comboBox1.Location = new Point(41, 283);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(94, 21);
            this.comboBox1.TabIndex = 99;
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.CheckOnClick = true;
            this.checkedListBox1.ColumnWidth = 150;
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Items.AddRange(new object[] {
            "dsadf",
            "asdfasdf",
            "sadf",
            "sadf",
            "asdf",
            "asdf",
            "sadf",
            "sadf",
            "sadf",
            "sadf",
            "sadf",
            "sadf",
            "asdf",
            "asdf",
            "sadf"});
            this.checkedListBox1.Location = new Point(41, 37);
            this.checkedListBox1.MultiColumn = true;
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new Size(501, 199);
            this.checkedListBox1.TabIndex = 98;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(16, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(157, 13);
            this.label1.TabIndex = 97;
            this.label1.Text = "Способ формирования ФКР :";
            // 
            // button2
            // 
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(467, 316);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 96;
            this.button2.Text = "Отмена";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Location = new Point(386, 316);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 95;
            this.button1.Text = "Печать";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // RepairFundForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new Size(556, 349);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.checkedListBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RepairFundForm";
            this.ShowInTaskbar = false;
            this.Text = "Отчет КР 1.1";
            this.Activated += new EventHandler(this.RepairFundForm_Activated);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }

     internal class f2_report_element_detail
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

        public bool isItalic;
        public bool isBold;

        public bool Calculated;



    }

     internal class f2_report_entity_detail
     {
         public string Район;
         public string Кол_во_МКД;
         public string Общая_площадь_помещений;
         public string Сумма_начисленных_взносов;
         public string Поступление;
         public string Процент;
         public bool isItalic;
         public bool isBold;

     }


    internal class kp11_print
    {

        private int _ACTUAL_MONTH;
        private int _ACTUAL_YEAR;
        private List<MyItem>  _SPOSOB_REMONT;
  
        private DateTime _firstMonthDay;
        private DateTime _lastMonthDay;


        public void do_print(int ACTUAL_MONTH, int ACTUAL_YEAR, List<MyItem> SPOSOB_REMONT)
        {
            if (SPOSOB_REMONT.Count == 0)
            {
                MessageBox.Show("Не выбран способ формирования ФКР !", "KP 1.1", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            _ACTUAL_MONTH = ACTUAL_MONTH + 1; // !!!!!!!! 0 = январь 
            _ACTUAL_YEAR = ACTUAL_YEAR;
            _SPOSOB_REMONT = SPOSOB_REMONT;
            _firstMonthDay = new DateTime(_ACTUAL_YEAR, _ACTUAL_MONTH, 1);
            _lastMonthDay = _firstMonthDay.AddMonths(1).AddDays(-1);


            string sql;
            DataTable dt=null;

            sql = 
" select  \r\n" +

"     mo.M_MOID, mo.NAME as MONAME, \r\n" + 
"   adm.M_ADMID, adm.M_MOID as ADMMOID, \r\n" +
"   adm.NAME as ADMNAME \r\n" +
"  from \r\n" +
"    M_MO mo  \r\n" +
"    left join\r\n" +
"    M_ADM adm on adm.M_MOID = mo.M_MOID \r\n"+
"  order by mo.NAME, adm.name ";
            try
            {
                dt = new work_with_oledb().ExecSQL_query(sql);
            }
            catch (Exception ex)
            {
                new work_with_oledb().show_err_exception(ex);

                return;
            }

            List<kp11_entity> mo_adm_list = new List<kp11_entity>();
            foreach (DataRow r in dt.Rows)
            {
                kp11_entity ke = new kp11_entity();
                ke.M_MOID = int.Parse(r["M_MOID"].ToString());
                ke.MONAME = r["MONAME"].ToString();
                // A district with no sub-district gives a null id; -1 matches no sub-district, and
                // the building query below takes that district's buildings by their null M_ADMID.
                ke.M_ADMID = r.IsNull("M_ADMID") ? -1 : int.Parse(r["M_ADMID"].ToString());
                ke.ADMNAME = r["ADMNAME"].ToString();
                mo_adm_list.Add(ke);
            }

            List<kp11_entity> mkd_list = new List<kp11_entity>();
            foreach (kp11_entity ke in mo_adm_list)
            {
                DataTable dt2 = null;

                sql = @" select  distinct m.O_MKDID, " +
                    " COALESCE(nasp.NAME, '') + ' ' + COALESCE(nasptype.NAME,'') + ', ' +    " +
                    " COALESCE(ut.NAME,'') + ' ' + COALESCE(m.ULICA_NAME,'') + ', ' +    " +
                    " COALESCE(m.DOM_NUMBER, '') as MKDNAME, " +
                    "COALESCE(m.DOM_SQUARE, 0.0) as  DOM_SQUARE, " +
                    "COALESCE(NACH.BIK, NACH2.BIK, '' ) as BIK, " +
                    "COALESCE(POSTUPL.POSTUPL, 0.0) as POSTUPL, " +
                    "COALESCE(m.COD_BARS, -1) as COD_BARS, " +
                    "mo.NAME as MONAME, " +
                    "COALESCE(sr.GROUP_COD, -1) as GROUP_COD " +

        "  from O_MKD m  " +
        "   left join O_SPECACCOUNT sa on sa.O_MKDID = m.O_MKDID  " +
               " and convert(datetime, ':SADATE') BETWEEN sa.PERIOD_BEGIN and COALESCE(sa.PERIOD_END, '2100-01-01') " +
                 " and sa.M_SPOSOB_REMONTID in :SPOSOB_REMONT " +
                " left join M_SPOSOB_REMONT sr ON sr.M_SPOSOB_REMONTID = sa.M_SPOSOB_REMONTID  " +
        "   left join M_NASPUNKT nasp on m.M_NASPUNKTID = nasp.M_NASPUNKTID  " +
        "   left join M_NASPUNKT_TYPE nasptype on nasptype.M_NASPUNKT_TYPEID = nasp.M_NASPUNKT_TYPEID  " +
        "   left join M_ULICA_TYPE ut on ut.M_ULICA_TYPEID = m.M_ULICA_TYPEID  " +
        "   left join  " +
        "     (  " +
        "       SELECT mkd.O_MKDID, COALESCE(b.BIK, '') as BIK " +
        "       FROM O_MONEY m  " +
        "       LEFT JOIN O_SPECACCOUNT sa ON sa.O_SPECACCOUNTID= m.O_SPECACCOUNTID  " +
               " and convert(datetime, ':SADATE') BETWEEN sa.PERIOD_BEGIN AND COALESCE(sa.PERIOD_END, '2100-01-01') " +
                " AND sa.M_SPOSOB_REMONTID IN :SPOSOB_REMONT " +
        "       INNER JOIN O_MKD mkd ON sa.O_MKDID = mkd.O_MKDID  " +
        "       LEFT JOIN O_BANK_INFO bi on m.O_BANK_INFOID = bi.O_BANK_INFOID" +
        "      LEFT JOIN M_BANK b on b.M_BANKID = bi.M_BANKID" +
        "      WHERE M_MOID = :M_MOID " +
        "         AND M_ADMID = :M_ADMID " +
        "         AND sa.O_SPECACCOUNTID IS NOT NULL " +
        "         AND m.ACTUAL_YEAR*1000+ACTUAL_MONTH = :ACTUAL " +
        "        ) NACH on NACH.O_MKDID = m.O_MKDID  " +
        "   left join  " +
        "     (  " +
        "       SELECT mkd.O_MKDID, COALESCE(b.BIK, '') as BIK " +
        "       FROM O_MONEY m  " +
        "       LEFT JOIN O_SPECACCOUNT sa ON sa.O_SPECACCOUNTID= m.O_SPECACCOUNTID  " +
               " AND convert(datetime, ':SADATE') BETWEEN sa.PERIOD_BEGIN AND COALESCE(sa.PERIOD_END, '2100-01-01') " +
                " AND sa.M_SPOSOB_REMONTID IN :SPOSOB_REMONT " +
        "       INNER JOIN O_MKD mkd ON sa.O_MKDID = mkd.O_MKDID  " +
        "       LEFT JOIN O_BANK_INFO bi on m.O_BANK_INFOID = bi.O_BANK_INFOID" +
        "      LEFT JOIN M_BANK b on b.M_BANKID = bi.M_BANKID" +
        "      WHERE M_MOID = :M_MOID " +
        "         AND M_ADMID = :M_ADMID " +
        "         AND sa.O_SPECACCOUNTID IS NOT NULL " +
        "         AND m.ACTUAL_YEAR*1000+ACTUAL_MONTH = :2ACTUAL " +
        "        ) NACH2 on NACH2.O_MKDID = m.O_MKDID  " +
        "   left join  " +
        "     (  " +
                " select POSTUPL, _money.O_MKDID from  " +
        "     (  " +
        "       select " +
        "       COALESCE(SUM(_money.FACT_POSTUPL + _money.DOHOD_CORRETION),0.0) as POSTUPL " +
         ", mkd3.O_MKDID " +
        "       from O_MONEY _money  " +
        "      left join O_SPECACCOUNT sa3 on sa3.O_SPECACCOUNTID = _money.O_SPECACCOUNTID " +
        "      left join O_MKD mkd3 on mkd3.O_MKDID = sa3.O_MKDID " +
        "      WHERE mkd3.M_MOID = :M_MOID " +
        "      AND mkd3.M_ADMID = :M_ADMID" +
        "      AND mkd3.MKD_LIC_NUMBER < 100000" +
        "      AND (_money.ACTUAL_YEAR*1000 + _money.ACTUAL_MONTH) <= :ACTUAL" +
        "      group by mkd3.O_MKDID " +
        "         ) _money " +

       "   left join " +
        "   ( " +
        "        select   " +
        "            count(*) as count_sbsp2, " +
        " sa2.O_MKDID " +
        "       from O_SPECACCOUNT sa2  " +
        "       inner join M_SPOSOB_REMONT spsb2 on sa2.M_SPOSOB_REMONTID = spsb2.M_SPOSOB_REMONTID " +
               "         and COALESCE(spsb2.EXCLUDED, 0) <> 1 " +
        "       group by sa2.O_MKDID " +
        "       having count(*) >= 2 and min(spsb2.M_SPOSOB_REMONTID) in " +
                "                        :SPOSOB_REMONT " +
        " ) sa on  _money.O_MKDID = sa.O_MKDID " +

        "         ) POSTUPL on m.O_MKDID = POSTUPL.O_MKDID  " +

        "    left join M_MO mo on mo.M_MOID = m.M_MOID  " +
        "   where m.M_MOID = :M_MOID and ( m.M_ADMID = :M_ADMID or m.M_ADMID is NULL) and COALESCE(m.MKD_LIC_NUMBER,0) between 1 and 99999 and COALESCE(m.COD_BARS,0) > 0 " +
          "  and sa.O_SPECACCOUNTID is NOT NULL ";

                sql = sql.Replace(":SPOSOB_REMONT", this.GetSPOSOB_REMONT_string4Query());
                sql = sql.Replace(":M_MOID", ke.M_MOID.ToString());
                sql = sql.Replace(":M_ADMID", ke.M_ADMID.ToString());
                sql = sql.Replace(":SADATE", ":YEAR-:DAY-:MONTH".Replace(":YEAR", _lastMonthDay.Year.ToString()).Replace(":DAY", _lastMonthDay.Day.ToString().PadLeft(2, '0')).Replace(":MONTH", _lastMonthDay.Month.ToString()));
                sql = sql.Replace(":ACTUAL", (_ACTUAL_YEAR * 1000 + _ACTUAL_MONTH).ToString());

                int ACTUAL_MONTH2 = _ACTUAL_MONTH;
                int ACTUAL_YEAR2 = _ACTUAL_YEAR;
                ACTUAL_MONTH2--;
                if (ACTUAL_MONTH2 == 0)
                {
                    ACTUAL_MONTH2 = 12;
                    ACTUAL_YEAR2--;
                }
          
                sql = sql.Replace(":2ACTUAL", (ACTUAL_YEAR2 * 1000 + ACTUAL_MONTH2).ToString());

                try
                {
                    dt2 = new work_with_oledb().ExecSQL_query(sql);
                }
                catch (Exception ex)
                {
                    new work_with_oledb().show_err_exception(ex);

                    return;
                }


                foreach (DataRow r in dt2.Rows)
                {
                    kp11_entity ke2 = new kp11_entity();
                    ke2.НаименованиеСубъектаРФ = "Ставропольский край";
                    ke2.НаименованиеМуниципальногоРайона = r["MONAME"].ToString();
                    ke2.КодМКД = int.Parse(r["COD_BARS"].ToString());
                    ke2.АдресМКД = r["MKDNAME"].ToString();
                    ke2.СпособФормированияФондаКапремонта = int.Parse(r["GROUP_COD"].ToString());
                    ke2.БИК = r["BIK"].ToString();
                    ke2.ОбъемСобранныхСредств = decimal.Parse(r["POSTUPL"].ToString());
                    mkd_list.Add(ke2);

                }

            }

            FileStream file = null;
            try
            {
                file = new FileStream(Path.GetDirectoryName(Application.ExecutablePath) + "\\templates\\кр1.1.xls", FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                  "Ошибка",
                  MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            HSSFWorkbook hssfworkbook = new HSSFWorkbook(file);
            ISheet s_cur = hssfworkbook.GetSheet("октябрь");

            string[] MonthStr = {"январь", "февраль", "март", "апрель", "май", "июнь", "июль",
                                 "август", "сентябрь", "октябрь", "ноябрь", "декабрь" };



            hssfworkbook.SetSheetName(0, MonthStr[_ACTUAL_MONTH - 1] + " " + _ACTUAL_YEAR.ToString());
       
            int Index = 0;
            int RowStart = 3;


            foreach (kp11_entity r in mkd_list)
            {
                Index++;


                NPOI.SS.UserModel.IRow row = s_cur.CreateRow(RowStart + Index);

                row.CreateCell(0).SetCellValue(Index.ToString());
                row.CreateCell(1).SetCellValue(r.НаименованиеСубъектаРФ);
                row.CreateCell(2);
                row.CreateCell(3).SetCellValue(r.НаименованиеМуниципальногоРайона);
                row.CreateCell(4);  
                                   
              
                if(r.КодМКД != -1)
                    row.Cells[4].SetCellValue(r.КодМКД);
                 
                row.CreateCell(5).SetCellValue(r.АдресМКД);
                row.CreateCell(6);
                row.CreateCell(7);
                row.CreateCell(8);
                row.CreateCell(9);
                row.CreateCell(10);
                row.CreateCell(11);
                row.CreateCell(12);
                row.CreateCell(13);
                row.CreateCell(14);
                row.CreateCell(15);
                if( r.СпособФормированияФондаКапремонта != -1)
                  row.Cells[15].SetCellValue(r.СпособФормированияФондаКапремонта);
                row.CreateCell(16).SetCellValue(r.БИК);
                row.CreateCell(17).SetCellValue(double.Parse(r.ОбъемСобранныхСредств.ToString()));
                row.CreateCell(18);
                row.CreateCell(19);
                row.CreateCell(20);
                row.CreateCell(21);
                row.CreateCell(22);
                row.CreateCell(23);
                row.CreateCell(24);
                row.CreateCell(25);
                row.CreateCell(26);
                row.CreateCell(27);

            }



            string[] s_reportname = { "кр1.1_", System.DateTime.Now.ToShortTimeString().Replace(":", "_"), "_____", System.DateTime.Now.ToShortDateString(), ".xls" };
            

            string sr;

            sr = String.Concat(s_reportname);
            try
            {

                FileStream fileWrite = new FileStream(Path.GetDirectoryName(Application.ExecutablePath) + "\\reports\\" + sr, FileMode.Create);
                hssfworkbook.Write(fileWrite);
                fileWrite.Close();

                Process.Start("xdg-open", "\"" + (Path.GetDirectoryName(Application.ExecutablePath) + "\\reports\\" + sr).Replace('\\', '/') + "\"");



            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                  "Ошибка",
                  MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }


        }
        private string GetSPOSOB_REMONT_string4Query()
        {
            string s = string.Empty;
            s += "(";

            foreach (MyItem mi in _SPOSOB_REMONT)
            {
                s += mi.Value.ToString();
                s += ",";
            }

            s += "-1";


            s += ")";

            return s;
        }
    }

     internal class kp11_entity
    {

        public int M_MOID;
        public string MONAME;


        public int M_ADMID;

        public string ADMNAME;

        public string НаименованиеСубъектаРФ;
        public string НаименованиеМуниципальногоРайона;
        public int КодМКД;
        public string АдресМКД;
        public int СпособФормированияФондаКапремонта;
        public string БИК;

        public decimal ОбъемСобранныхСредств;




    }
}
