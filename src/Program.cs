using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace cydevel
{
    static class Program
    {
        /// <summary>
        /// No arguments: the KR 1.1 dialog. Otherwise, with months typed 1-12:
        ///   f2 MONTH YEAR ZERO ID...         the F-2 report (ZERO 1 drops zero rows)
        ///   f2_detail MONTH YEAR ZERO ID...  the F-2 detail report
        ///   money O_MKDID FROM_MONTH FROM_YEAR TO_MONTH TO_YEAR
        /// </summary>
        [STAThread]
        internal static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length == 0)
            {
                Application.Run(new RepairFundForm());
                return;
            }

            switch (args[0])
            {
                case "f2":
                    new f2_print().do_print(int.Parse(args[1]) - 1, int.Parse(args[2]), GetSPOSOB_REMONT(args.Skip(4)), args[3] == "1");
                    break;
                case "f2_detail":
                    new f2_print_detail().do_print(int.Parse(args[1]) - 1, int.Parse(args[2]), GetSPOSOB_REMONT(args.Skip(4)), args[3] == "1");
                    break;
                case "money":
                    new print_money_print().do_print(int.Parse(args[1]), int.Parse(args[2]) - 1, int.Parse(args[3]), int.Parse(args[4]) - 1, int.Parse(args[5]));
                    break;
            }
        }

        /// <summary>
        /// The chosen ways of forming the fund, named as the dialog lists them.
        /// </summary>
        private static List<MyItem> GetSPOSOB_REMONT(IEnumerable<string> ids)
        {
            List<int> id_list = ids.Select(int.Parse).ToList();
            List<MyItem> SPOSOB_REMONT_list = new List<MyItem>();
            foreach (DataRow r in new work_with_oledb().ExecSQL_query(RepairFundForm.SPOSOB_REMONT_query).Rows)
            {
                int id = int.Parse(r["M_SPOSOB_REMONTID"].ToString());
                if (id_list.Contains(id))
                    SPOSOB_REMONT_list.Add(new MyItem(r["NAME"].ToString(), id));
            }
            return SPOSOB_REMONT_list;
        }
    }
}
