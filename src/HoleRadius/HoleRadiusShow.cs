/*
 * Window listing groups of holes in a three-column table, with one row for each dictionary entry.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MELROLOR.HoleRadius
{
    /// <summary>
    /// 孔径抽查结果窗口,每行一组孔:孔宽、边数、个数
    /// </summary>
    public class HoleRadiusShow : Form
    {
        public HoleRadiusShow(Dictionary<string, List<PointParameter>> pointDic)
        {
            Text = "孔径抽查";
            ClientSize = new Size(360, 400);
            StartPosition = FormStartPosition.CenterScreen;
            ListView lv = new ListView()
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true
            };
            lv.Columns.Add("孔宽", 120);
            lv.Columns.Add("边数", 100);
            lv.Columns.Add("个数", 100);
            foreach (var item in pointDic)
            {
                // Keys are split on '_' into width and side count, so key[1] throws if a key has
                // no underscore. Example: key "12.5_6" with 40 entries gives the row 12.5, 6, 40.
                string[] key = item.Key.Split('_');
                lv.Items.Add(new ListViewItem(new[] { key[0], key[1], item.Value.Count.ToString() }));
            }
            Controls.Add(lv);
        }
    }
}
